/*
 * Plays the contest, book, equipment, learning, status and item shop popups through typed
 * commands. Each test starts a new game and most go to Saturday with ToSaturday, since a purchase
 * there ends the day and leaves the next one for Sunday. Lines, OpenIncident and FightToTheEnd
 * come from JobsBattle, and the player and the clicks come from Play. The last test checks that
 * each purchase is refused and that nothing is spent or advanced.
 */
using System;
using System.Linq;
using UnityEngine;
using WorkingHero.Start;
using Xunit;
using static WorkingHero.Tests.JobsBattle;
using static WorkingHero.Tests.Play;

namespace WorkingHero.Tests
{
    /// <summary>
    /// Jobs 14-18 and 20 of JOBS.md (contests, books, equipment, learning, status, item shop)
    /// played through the scene that the start builds, then the refusals of their purchases.
    /// </summary>
    public class JobsShop : IDisposable
    {
        /// <summary>No handler failed in the game loop while the test played.</summary>
        public void Dispose()
        {
            // xUnit disposes the class after each test, so a handler that threw inside the game
            // loop fails the test even when every assertion passed.
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void ContestFightsTheLevelsNpcForItsFeeAndItsLastLevelOpensTheNext()
        {
            NewGame();
            ToSaturday();
            Run("click OpenContest");
            // Lines lets Assert.Contains match one row whole, so a row with an extra or missing
            // column fails instead of matching as a substring.
            string[] rows = Lines(Run("look"));
            Assert.Contains("  ct01: 街頭格鬥賽 | 地下格鬥賽，報名費視乎級數。 | 0/3 | 200", rows);
            Assert.Contains("  ct02: 武林大會 | 稱霸街頭格鬥賽後開放。", rows);
            // The locked contest's row carries only its unlock text, with no levels, no fee and no
            // button.
            Assert.Null(Program.FindButton("ct02/Button"));

            // Level 0 against 街頭混混; two taps of QuitBattle lose it, and the day ends all the same.
            int cash = Me.cash, exposure = Me.exposure, experience = Me.experience, mood = Me.mood;
            // The level 0 fee of 200 is taken on entry, before the battle is decided.
            Run("click ct01/Button");
            Assert.Contains("Opponent: 街頭混混", Run("look"));
            Assert.Equal(cash - 200, Me.cash);
            // The two taps come back to back; JobsBattle shows that a two-second wait between them
            // only asks again.
            string lost = Run("click QuitBattle") + Run("click QuitBattle");
            Assert.Contains(Shown("battleEnd2"), lost);
            Assert.Contains(Shown("battleEnd4"), lost);
            // A lost battle still adds 1 exposure but no experience.
            Assert.Equal(exposure + 1, Me.exposure);
            Assert.Equal(experience, Me.experience);
            Assert.True(Me.mood < mood);
            Assert.Equal(0, Me.Get("contests.ct01.level"));
            // The date moves from Saturday 9/4 to Sunday 9/5 and the player is at home, so the
            // loss ended the day.
            Assert.Contains("place: 家中   day: 第 1 年 9 月 5 日 (日)", Run("look"));

            // The last level, with a player strong and sure enough to win at the first hit.
            ToSaturday();
            // With three levels (0/3), level 2 is the last, and the fee shown for it becomes 800.
            Me.Set("contests.ct01.level", 2);
            Me.Set("attackBase", 500);
            // A large attack and a sure hit let FightToTheEnd win at once; it asserts that the
            // battle closed within its turn limit.
            Me.Set("hitrateBase", 100);
            Run("click OpenContest");
            Assert.Contains("  ct01: 街頭格鬥賽 | 地下格鬥賽，報名費視乎級數。 | 2/3 | 800", Lines(Run("look")));
            cash = Me.cash;
            exposure = Me.exposure;
            Run("click ct01/Button");
            Assert.Contains("Opponent: 武館師傅", Run("look"));
            FightToTheEnd();
            // The level rises and pays the prize (300); the last one adds 5 exposure and opens 武林大會.
            Assert.Equal(3, Me.Get("contests.ct01.level"));
            // Worked: the fee of 800 is paid, then the prize of 300 comes back on winning.
            Assert.Equal(cash - 800 + 300, Me.cash);
            // 1 exposure for the battle, as in the lost one, plus 5 for clearing the last level.
            Assert.Equal(exposure + 1 + 5, Me.exposure);
            // The second Saturday is day 11, and the battle ends it, so the day is 12.
            Assert.Equal(12, Me.day);
            Run("click OpenContest");
            rows = Lines(Run("look"));
            Assert.Contains("  ct01: 街頭格鬥賽 | 你已稱霸街頭格鬥賽。", rows);
            // The fee prints with a thousands separator, and the opened contest has two levels.
            Assert.Contains("  ct02: 武林大會 | 各路高手雲集的比武大會。 | 0/2 | 1,000", rows);
        }

        [Fact]
        public void BookSellsItsNextLevelAppliesItAndEndsTheDay()
        {
            NewGame();
            ToSaturday();
            Run("click OpenBook");
            string[] rows = Lines(Run("look"));
            // A book with a skill name shows its level; one without it shows its progress (0/2).
            // book03 is not offered yet.
            Assert.Contains("  book01: 《職場求生術》上冊 | 自修時學到更多。 | LV. 0 | 300 | 職場求生術", rows);
            Assert.Contains("  book02: 《健身入門》第一版 | 體能與氣力提升。 | 0/2 | 200", rows);
            Assert.DoesNotContain(rows, r => r.Contains("book03"));

            int cash = Me.cash;
            // Buying on Saturday (day 4): 300 spent, book level 1, workPracticeExtra 10, and the
            // day moves to 5.
            Assert.Contains(Shown("levelUp", "職場求生術"), Run("click book01/Button"));
            Assert.Equal(cash - 300, Me.cash);
            Assert.Equal(1, Me.Get("books.book01.level"));
            Assert.Equal(10, Me.Get("workPracticeExtra"));
            Assert.Equal(5, Me.day);

            // Sunday: the next volume is offered; a book without a skill name ends the day without a level-up.
            Run("click OpenBook");
            Assert.Contains("  book01: 《職場求生術》中冊 | 自修時學到更多。 | LV. 1 | 500 | 職場求生術", Lines(Run("look")));
            int strength = Me.strength;
            // book02 has no skill name, so it prints no level-up text but still raises strength by
            // 1 and ends day 5.
            Assert.DoesNotContain("升級了", Run("click book02/Button"));
            Assert.Equal(strength + 1, Me.strength);
            Assert.Equal(6, Me.day);

            // At its last level a book shows its max texts and no button, or hides when it says so.
            Me.Set("books.book01.level", 3);
            Me.Set("books.book02.level", 2);
            ToSaturday();
            Run("click OpenBook");
            rows = Lines(Run("look"));
            // At max, the level becomes a coloured MAX label and the price column is gone.
            Assert.Contains("  book01: 《職場求生術》全集 | 已讀畢全套。 | [c][ffc400]LV. MAX[/c] | 職場求生術", rows);
            Assert.DoesNotContain(rows, r => r.Contains("book02"));
            Assert.Null(Program.FindButton("book01/Button"));
        }

        [Fact]
        public void EquipmentLevelsUpAndTheAirConditionerStaysOutsideTheCapacityAndUpgradesTheHome()
        {
            NewGame();
            // 10000 covers 1500 and 300 now, plus 3000 for the air conditioner's second level
            // later.
            Me.cash = 10000;
            ToSaturday();
            Run("click OpenEquipment");
            string[] rows = Lines(Run("look"));
            Assert.Contains("  eq01: 窗口冷氣機 | 在家休息回復更多體能。 | LV. 0 | 1,500", rows);
            Assert.Contains("  eq02: 啞鈴 | 體格增強。 | LV. 0 | 300", rows);
            Assert.Contains("  lblEquipmentCapacity: 5", rows);
            Assert.Contains("  lblEquipmentAmount: 0", rows);

            int rest = Me.Get("fitnessHomeRest");
            Assert.Contains(Shown("levelUp", "窗口冷氣機"), Run("click eq01/Button"));
            Assert.Equal(10000 - 1500, Me.cash);
            // One level of the air conditioner adds 2 to fitnessHomeRest.
            Assert.Equal(rest + 2, Me.Get("fitnessHomeRest"));

            // Sunday: the air conditioner takes no room; the dumbbells do.
            Run("click OpenEquipment");
            rows = Lines(Run("look"));
            Assert.Contains("  eq01: 變頻冷氣機 | 在家休息回復更多體能。 | LV. 1 | 3,000", rows);
            // After the air conditioner's first level, the amount is still 0, so it uses none of
            // the capacity of 5.
            Assert.Contains("  lblEquipmentAmount: 0", rows);
            int body = Me.body;
            Assert.Contains(Shown("levelUp", "啞鈴"), Run("click eq02/Button"));
            Assert.Equal(body + 1, Me.body);
            // The dumbbells raise body by 1 and take one unit of room.
            Assert.Equal(1, Me.equipmentAmount);

            // Its last level turns the home banner to the upgraded one.
            ToSaturday();
            // The banner label is checked before the last level so the later change can be told
            // apart.
            Assert.DoesNotContain("home_banner_upgraded", Run("look"));
            Run("click OpenEquipment");
            // Level 1 to 2, its last, costs 3000 of the 8200 left; MAX shows afterward.
            Run("click eq01/Button");
            Assert.Contains("  Label: home_banner_upgraded", Lines(Run("look")));
            Run("click OpenEquipment");
            Assert.Contains("  eq01: 變頻冷氣機 | 家中四季如春。 | [c][ffc400]LV. MAX[/c]", Lines(Run("look")));
            // With no level to buy, no button is built, so FindButton returns null.
            Assert.Null(Program.FindButton("eq01/Button"));
        }

        [Fact]
        public void LearningRaisesTheSelectedRowForItsExperience()
        {
            NewGame();
            ToSaturday();
            // 1000 experience covers both purchases: 50 now and 80 on Sunday.
            Me.experience = 1000;
            Run("click OpenLearning");
            string[] rows = Lines(Run("look"));
            // Foundations show the level, the player's cap and the maximum; unlearned spells and styles are hidden.
            Assert.Contains("  fd01: 拳腳功夫 | 提升攻擊力 | LV. 1/5/20", rows);
            Assert.Contains("  fd07: 招式心得 | 增加招式欄位 | LV. 2/3", rows);
            Assert.Contains("  sp01: 養氣訣 | 每回合攻擊 +3；受傷時每回合回復 5% 血氣 | LV. 1", rows);
            Assert.Contains("  st04: 醉拳 | 造成攻擊力 0.75 倍傷害，本回合攻擊 +5（上限 30） | LV. 1 | 拳法 | 15", rows);
            Assert.DoesNotContain(rows, r => r.Contains("sp03") || r.Contains("st05"));

            Run("click fd01/Button");
            // Selecting a row only shows its cost; the level rises when OnPurchase is tapped.
            Assert.Contains("  lblExperience: 50", Lines(Run("look")));
            Assert.Contains(Shown("levelUp", "拳腳功夫"), Run("click OnPurchase"));
            Assert.Equal(2, Me.Get("coreFighting"));
            // Worked: 1000 - 50 = 950, and the purchase ends day 4.
            Assert.Equal(950, Me.experience);
            Assert.Equal(5, Me.day);

            // Sunday: a spell, which shows what its next level does.
            Run("click OpenLearning");
            Run("click sp01/Button");
            rows = Lines(Run("look"));
            // The next level of 養氣訣 raises its numbers from +3 and 5% to +4 and 6%.
            Assert.Contains("  lblFunction: 每回合攻擊 +4；受傷時每回合回復 6% 血氣", rows);
            Assert.Contains("  lblExperience: 80", rows);
            Assert.Contains(Shown("levelUp", "養氣訣"), Run("click OnPurchase"));
            Assert.Equal(2, Me.Get("spells.sp01.level"));
            // Worked: 950 - 80 = 870.
            Assert.Equal(870, Me.experience);
            Assert.Equal(6, Me.day);
        }

        [Fact]
        public void StatusChoosesTheStrikeSpellAndStylesThatTheNextBattleUses()
        {
            NewGame();
            Run("click OpenStatus");
            string[] sheet = Lines(Run("look"));
            Assert.Contains("  labelStrength: 5", sheet);
            Assert.Contains("  labelPosition: 見習生", sheet);
            // The sheet shows the monthly salary, dailySalary times 30.
            Assert.Contains("  labelSalary: " + Me.dailySalary * 30, sheet);
            Assert.Contains("  labelStrikeTitle: 正義鐵拳", sheet);
            Assert.Contains("  labelSpellTitle: 養氣訣", sheet);
            Assert.Contains("  st02: 掃堂腿 | 造成攻擊力 1.25 倍傷害，其後兩回合每回合再造成 5 點傷害 | 1 | 15", sheet);

            // The strike comes from the styles not in use.
            Run("click OnStrikeSelectionButtonClick");
            string choices = Run("look");
            Assert.Contains("st04: 醉拳", choices);
            Assert.DoesNotContain("st02", choices);
            Run("click st04/Button");
            Run("click OnConfirmButtonClick");
            // A pick closed without confirming is dropped.
            Run("click OnStrikeSelectionButtonClick");
            Run("click st01/Button");
            Run("click OnSelectionOverlayClose");
            Run("click OnSpellSelectionButtonClick");
            Run("click sp02/Button");
            Run("click OnConfirmButtonClick");

            // Styles: coreStyle 2 slots, both taken; freeing one lets one other in, and no more.
            Run("click OnStylesSelectionButtonClick");
            choices = Run("look");
            Assert.Contains("  Count: 0", Lines(choices));
            Assert.DoesNotContain("st04", choices);
            Run("click st02/Button");
            Assert.Contains("  Count: 1", Lines(Run("look")));
            // Freeing st02 gives one free slot and st01 fills it; tapping st02 again is refused,
            // so Count stays 0.
            Run("click st01/Button");
            Run("click st02/Button");
            Assert.Contains("  Count: 0", Lines(Run("look")));
            Run("click OnConfirmButtonClick");
            sheet = Lines(Run("look"));
            Assert.Contains("  labelStrikeTitle: 醉拳", sheet);
            Assert.Contains("  labelSpellTitle: 護體罡氣", sheet);
            Assert.Contains("  st01: 正義鐵拳 | 造成攻擊力 2 倍傷害 | 1 | 30", sheet);
            // st02 was swapped out for st01, and st04 is not offered because it is the strike.
            Assert.DoesNotContain(sheet, l => l.Contains("st02"));

            // A save with no strike and no spell flagged takes the ones picked.
            Run("click ClosePopup");
            // Clearing the flags in the save leaves no strike and no spell marked before the picks
            // are made again.
            Me.Set("styles.st04.strike", "false");
            Me.Set("spells.sp02.selected", "false");
            Run("click OpenStatus");
            Run("click OnStrikeSelectionButtonClick");
            Run("click st04/Button");
            Run("click OnConfirmButtonClick");
            Run("click OnSpellSelectionButtonClick");
            Run("click sp02/Button");
            Run("click OnConfirmButtonClick");
            Run("click ClosePopup");
            // An incident battle reads the picks: strike st04, spell sp02, and styles st01 and
            // st03 in that order.
            OpenIncident("inc02");
            Run("click 0/Button");
            Assert.Equal("st04", Battle.self.strike.id);
            Assert.Equal("sp02", Battle.self.selectedSpell.id);
            Assert.Equal(new[] { "st01", "st03" }, Battle.self.selectedStyles.Select(s => s.id));
        }

        [Fact]
        public void ItemShopCountsAndThanksAndTheStoreStandInLeavesItUnpaid()
        {
            NewGame();
            Run("click OpenItem");
            string[] rows = Lines(Run("look"));
            // Owned counts, or for a limited item the purchases left.
            Assert.Contains("  item01: 提神飲品x3 | 即時回復 30 點精神。 | 0 | 12", rows);
            Assert.Contains("  item02: 新手禮包 | 現金 3000 及經驗 200，限購一次。 | 1 | 30", rows);
            Assert.Contains("  item03: 支持開發團隊 | 多謝你的支持！ | 0 | 0", rows);

            Assert.Contains(Shown("IAP_failed"), Run("click item01/Button"));
            Assert.Contains(Shown("IAP_failed"), Run("click item02/Button"));
            Assert.Contains(Shown("IAP_thanks"), Run("click item03/Button"));
            // Failed purchases record nothing under items.
            Assert.Equal(0, Me.jsonNode["items"].Count);

            // Paid (only a test can have the store say so): the pack counts 3, the limited item is used up.
            Store.Billing.AnswerPaid = true;
            try
            {
                Run("click item01/Button");
                Run("click item02/Button");
            }
            finally
            {
                Store.Billing.AnswerPaid = false;
            }
            Run("click ClosePopup");
            Run("click OpenItem");
            rows = Lines(Run("look"));
            // One paid pack adds 3, matching the x3 in its name.
            Assert.Contains("  item01: 提神飲品x3 | 即時回復 30 點精神。 | 3 | 12", rows);
            Assert.Contains("  item02: 新手禮包 | 現金 3000 及經驗 200，限購一次。 | 0 | 30", rows);
            // With no purchases left, item02 shows 0 and has no button.
            Assert.Null(Program.FindButton("item02/Button"));
        }

        [Fact]
        public void PurchasesAreRefusedOnShortEnergyCashRoomExperienceOrAtTheCap()
        {
            NewGame();
            ToSaturday();
            int day = Me.day;
            // Each row holds the taps for one purchase; learning needs OnPurchase after picking
            // its row.
            string[][] buys = { new[] { "OpenContest", "ct01/Button" }, new[] { "OpenBook", "book01/Button" },
                new[] { "OpenEquipment", "eq02/Button" }, new[] { "OpenLearning", "fd01/Button", "OnPurchase" } };
            // Joins the printed text of every tap, then closes the popup so that the next purchase
            // starts from the place.
            Func<string[], string> buy = taps => string.Concat(taps.Select(t => Run("click " + t))) + Run("click ClosePopup");

            // 5 energy is too little for all four purchases.
            Me.energy = 5;
            foreach (string[] taps in buys)
                Assert.Contains(Shown("insufficientEnergy"), buy(taps));
            Me.energy = 100;
            Me.cash = 100;
            // Learning costs experience, not cash, so only the first three are tried with 100
            // cash.
            foreach (string[] taps in buys.Take(3))
                Assert.Contains(Shown("insufficientCash"), buy(taps));
            Me.cash = 10000;
            // Capacity equal to the amount leaves no room for the dumbbells.
            Me.Set("equipmentCapacity", Me.equipmentAmount);
            Assert.Contains(Shown("insufficientEquipmentCapacity"), buy(buys[2]));
            Me.experience = 0;
            Assert.Contains(Shown("insufficientExperience"), buy(buys[3]));
            // At the player's cap (coreFightingMax 5) a foundation learns no more.
            Me.experience = 1000;
            // 5 is coreFightingMax, so fd01 is refused even with 1000 experience.
            Me.Set("coreFighting", 5);
            Assert.Contains(Shown("maxLevel"), buy(buys[3]));

            // No refused purchase ended the day or took cash, experience or levels.
            Assert.Equal(day, Me.day);
            Assert.Equal(10000, Me.cash);
            Assert.Equal(1000, Me.experience);
            Assert.Equal(0, Me.Get("contests.ct01.level"));
            Assert.Equal(0, Me.Get("books.book01.level") + Me.Get("equipments.eq02.level"));
            // The air conditioner needs no room in a full home.
            Run("click OpenEquipment");
            // The air conditioner is bought even with capacity full, because it needs no room.
            Assert.Contains(Shown("levelUp", "窗口冷氣機"), Run("click eq01/Button"));
        }
    }
}
