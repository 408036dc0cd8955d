/*
 * Checks Player, Style, Spell and Foundation rules directly on objects built from single-quoted
 * JSON through Rules.P and Rules.J, with no scene. It covers the calendar derived from the day,
 * the bounds applied by setters and on reads, the battle values derived from bases, cores,
 * foundation rates and mood, and the experience and mana curves. Tests that read foundation rates
 * install their own table with Rates first, and the energy checks call FreshEngine so PlayerPrefs
 * starts from an empty file.
 */
using SimpleJSON;
using UnityEngine;
using WorkingHero.Controller;
using WorkingHero.Data;
using Xunit;
using static WorkingHero.Tests.Rules;

namespace WorkingHero.Tests
{
    public class RulesPlayer
    {
        /// <summary>
        /// Day 1 is year 1, 1 September, weekday 3 and week 1; day 121 falls 120 days later, on 1
        /// January of year 2, in week 120 / 7 + 1 = 18. A set of 0 is stored as 1 and 5000 as 1800.
        /// </summary>
        [Theory]
        // set day, stored day, year, month, dayOfMonth, dayOfWeek, week
        [InlineData(121, 121, 2, 1, 1, 4, 18)]
        [InlineData(0, 1, 1, 9, 1, 3, 1)]
        [InlineData(5000, 1800, 6, 8, 30, 3, 258)]
        public void CalendarFollowsTheDay(int set, int day, int year, int month, int dayOfMonth, int dayOfWeek, int week)
        {
            // The JSON day is only a starting point; every calendar field is read after the setter
            // runs.
            var p = P("{'day':'1'}");

            p.day = set;

            Assert.Equal(new[] { day, year, month, dayOfMonth, dayOfWeek, week },
                new[] { p.day, p.year, p.month, p.dayOfMonth, p.dayOfWeek, p.week });
        }

        [Fact]
        public void SettersClampToTheirOwnBounds()
        {
            // An empty node leaves every value at its default, which the read-side minimums below
            // rely on.
            var p = P("{}");

            p.mood = 150;
            Assert.Equal(100, p.mood);
            p.mood = -5;
            Assert.Equal(0, p.mood);
            p.strength = 41;
            Assert.Equal(40, p.strength);
            // Experience has its own cap of 999999, above maxExperience.
            p.experience = 150000;
            Assert.Equal(150000, p.experience);
            p.experience = 2000000;
            Assert.Equal(999999, p.experience);
            p.exposure = 600;
            Assert.Equal(500, p.exposure);
            // Cash is capped from above only.
            p.cash = -50;
            Assert.Equal(-50, p.cash);
            p.cash = int.MaxValue;
            Assert.Equal(Player.maxCash, p.cash);
            p.lastAction = 120;
            Assert.Equal(99, p.lastAction);
            p.lastAction = -1;
            Assert.Equal(0, p.lastAction);
            // Weapon cores are at least 1 on read and on write, at most 10.
            Assert.Equal(1, p.coreFist);
            p.coreFist = 0;
            // Get reads the stored node, so this proves the setter wrote 1 and not only that the
            // getter raised 0.
            Assert.Equal(1, p.Get("coreFist"));
            p.coreFist = 15;
            Assert.Equal(10, p.coreFist);
            // The recovery period reads at least 10 and is written within 10..600.
            Assert.Equal(10, p.energyRecoverDurationInSecond);
            p.energyRecoverDurationInSecond = 1000;
            Assert.Equal(600, p.energyRecoverDurationInSecond);
        }

        [Fact]
        public void CurrentValuesAreClampedOnReadToTheirMaximum()
        {
            // Energy is read from PlayerPrefs, so a new empty file is needed for the no-key case.
            FreshEngine();
            // With an empty rate table the core terms add nothing, so healthMax is just healthBase
            // 200 and the stored 500 reads as 200.
            Rates();
            var p = P("{'healthBase':'200','health':'500','manaBase':'50','mana':'80','energyMax':'100','energy':'5'}");

            Assert.Equal(200, p.health);
            Assert.Equal(50, p.mana);
            p.health = -5;
            Assert.Equal(0, p.health);
            // healthLost is healthMax minus current health: 200 - 0.
            Assert.Equal(200, p.healthLost);
            p.mana = 999;
            Assert.Equal(50, p.mana);

            // Energy lives in PlayerPrefs: with no key it is full, whatever the JSON holds.
            Assert.Equal(100, p.energy);
            p.energy = 500;
            Assert.Equal(100, PlayerPrefs.GetInt("energy"));
            p.energy = 40;
            Assert.Equal(40, p.energy);
            // A lower energyMax takes effect on read.
            p.energyMax = 30;
            Assert.Equal(30, p.energy);
            // The lower maximum clamps only the read; the stored 40 stays.
            Assert.Equal(40, PlayerPrefs.GetInt("energy"));
        }

        [Fact]
        public void DerivedBattleValues()
        {
            // Rates used below: foundation 5, spell 3, fighting 2, tolerance 4, protection 3,
            // quickness 2, sensitivity 5.
            Rates("coreFoundation:5", "coreSpell:3", "coreFighting:2", "coreTolerance:4", "coreProtection:3", "coreQuickness:2", "coreSensitivity:5", "coreTackle:6");
            // Only ids a and b are known, so the stored spell under x (id gone) counts for nothing
            // in manaMax.
            GameController.spells = new SpellCollection(J("[{'id':'a'},{'id':'b'}]"));
            var p = P("{'healthBase':'100','exposure':'10','coreFoundation':'2','body':'4'," +
                "'manaBase':'50','mind':'3','coreSpell':'2','spells':{'a':{'id':'a','level':'2'},'b':{'id':'b','level':'1'},'x':{'id':'gone','level':'5'}}," +
                "'attackBase':'50','strength':'10','coreFighting':'5','mood':'99'," +
                "'coreTolerance':'5','defenseBase':'9','coreProtection':'5','shieldBase':'4'," +
                "'coreQuickness':'5','speed':'6','dodgeBase':'100','coreSensitivity':'5','luck':'7','hitrateBase':'80'," +
                "'explodeBase':'150','tackleBase':'5','coreTackle':'5','ai':'3'}");

            // healthBase + exposure x coreFoundation x rate + body x 50, at most 9999.
            Assert.Equal(400, p.healthMax);
            // manaBase + mind x 20 + learned spell levels (unknown ids skipped) x coreSpell x rate.
            Assert.Equal(128, p.manaMax);
            // (attackBase + strength x 5 + coreFighting x rate) x mood step (80..120 %, mood capped at 99).
            Assert.Equal(132, p.attack);
            p.mood = 100;
            Assert.Equal(132, p.attack);
            p.mood = 39;
            // Mood 39 gives the 90 % step: 110 x 0.9 = 99.
            Assert.Equal(99, p.attack);
            p.attackExtra = -1000;
            // The current attack never drops below 1.
            Assert.Equal(1, p.attackCurrent);
            // Damage taken in percent: 100 - (core x rate + body / 4 + base + extra), within 25..100.
            Assert.Equal(70, p.defenseCurrent);
            p.defenseExtra = 60;
            Assert.Equal(25, p.defenseCurrent);
            p.defenseExtra = -50;
            Assert.Equal(100, p.defenseCurrent);
            Assert.Equal(80, p.shieldCurrent);
            p.shieldExtra = 70;
            Assert.Equal(25, p.shieldCurrent);
            // Dodge and hit rate have no clamp.
            Assert.Equal(116, p.dodgeCurrent);
            Assert.Equal(112, p.hitrateCurrent);
            // 120 + strength + (stored explodeBase - 120 when above 0).
            Assert.Equal(160, p.explode);
            Assert.Equal(130, P("{'strength':'10'}").explode);
            Assert.Equal(65, p.tackle);
            // A nonzero ai marks the player as an NPC; no ai key means a player.
            Assert.True(p.isNPC);
            Assert.False(P("{}").isNPC);

            p.healthBase = 9999;
            Assert.Equal(Player.maxBattleData, p.healthMax);
        }

        [Fact]
        public void ExperienceAndManaFormulas()
        {
            JSONNode curve = J("{'experienceBase':'100','experienceGrowth':'50','manaBase':'20','manaGrowth':'10'}");
            var style = new Style(curve);
            var spell = new Spell(curve);

            // base + (int)(base x growth % x (level - 1)), never below 0.
            Assert.Equal(100, style.GetExperienceRequired());
            // Level 3: 100 + (int)(100 x 50 % x 2) = 200.
            Assert.Equal(200, style.GetExperienceRequired(3));
            Assert.Equal(100, spell.GetExperienceRequired());
            Assert.Equal(200, spell.GetExperienceRequired(3));
            style.level = 4;
            // With no argument the style's own level 4 is used: 20 + 20 x 10 % x 3 = 26.
            Assert.Equal(26, style.GetManaRequired());
            Assert.Equal(20, style.GetManaRequired(1));

            JSONNode odd = J("{'experienceBase':'10','experienceGrowth':'15','manaBase':'10','manaGrowth':'-100'}");
            // 10 + (int)(10 x 15 % x 1) = 11, the fraction truncated, and the same for all three
            // types.
            Assert.Equal(11, new Style(odd).GetExperienceRequired(2));
            Assert.Equal(11, new Spell(odd).GetExperienceRequired(2));
            Assert.Equal(11, new Foundation(odd).GetExperienceRequired(2));
            // 10 + 10 x -100 % x 2 = -10, raised to 0.
            Assert.Equal(0, new Style(odd).GetManaRequired(3));

            JSONNode falling = J("{'experienceBase':'100','experienceGrowth':'-100'}");
            Assert.Equal(0, new Style(falling).GetExperienceRequired(3));
            Assert.Equal(0, new Spell(falling).GetExperienceRequired(3));
            // Foundation follows the same curve: 100 + 100 x 50 % x 2 = 200.
            Assert.Equal(200, new Foundation(curve).GetExperienceRequired(3));
        }
    }
}
