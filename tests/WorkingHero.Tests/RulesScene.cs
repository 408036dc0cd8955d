using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WorkingHero.Data;
using WorkingHero.Helper;
using WorkingHero.Start;
using Xunit;
using static WorkingHero.Tests.Rules;

namespace WorkingHero.Tests
{
    /// <summary>
    /// Rules that need the scene: NoticeHelper (its tweens, mask and label), and the battle's
    /// starting mana.
    /// </summary>
    public class RulesScene
    {
        readonly Scene scene;
        readonly NoticeHelper notices;
        // What the notice label showed while playing, and the callbacks, in the order they happened.
        readonly List<string> log = new List<string>();

        public RulesScene()
        {
            FreshEngine();
            scene = Scene.Build();
            // The first frame runs Start: GameController loads the notices, NoticeHelper finds it.
            Host.Step(0.05f);
            notices = scene.Notice;
            string last = null;
            Host.FrameEnd += () =>
            {
                if (notices.isPlaying && notices.noticeText.text != last)
                {
                    log.Add(last = notices.noticeText.text);
                }
            };
        }

        static Notice Note(string id, string text)
        {
            return new Notice(J("{'id':'" + id + "','text':'" + text + "'}"));
        }

        [Fact]
        public void DisabledOrEmptyNoticeRunsTheCallbackAtOnce()
        {
            notices.enabled = false;
            notices.StartNotice(Note("a", "Alpha"), () => log.Add("A"));
            notices.enabled = true;
            notices.StartNotice(null, () => log.Add("B"));

            Assert.Equal(new[] { "A", "B" }, log);
            Assert.False(notices.isPlaying);
            Host.RunUntilIdle();
            Assert.Equal(new[] { "A", "B" }, log);
        }

        [Fact]
        public void NoticeWhilePlayingWaitsAndCallbacksRunWhenTheQueueDrains()
        {
            notices.StartNotice(Note("a", "got &value1&"), () => log.Add("A"), "5", 1);
            notices.StartNotice(Note("b", "Beta"), () => log.Add("B"));

            Assert.True(notices.isPlaying);
            Assert.True(notices.mask.gameObject.activeSelf);
            Assert.Equal("got 5", notices.noticeText.text);
            Host.RunUntilIdle();
            Assert.Equal(new[] { "got 5", "Beta", "A", "B" }, log);
            Assert.False(notices.isPlaying);
            Assert.False(notices.mask.gameObject.activeSelf);
        }

        [Fact]
        public void QueueAboveZeroIsHeldUntilStartedByIndex()
        {
            notices.StartNotice(Note("c", "Gamma"), 1, () => log.Add("C"));
            Host.RunUntilIdle();
            Assert.Empty(log);
            Assert.False(notices.isPlaying);

            // An empty queue runs its finish callback at once.
            notices.StartNotice(7, () => log.Add("empty"));
            notices.StartNotice(1, () => log.Add("done"));
            Assert.Equal("Gamma", notices.noticeText.text);
            Host.RunUntilIdle();

            // The queue's finish callback runs before the notices' own callbacks.
            Assert.Equal(new[] { "empty", "Gamma", "done", "C" }, log);
        }

        [Fact]
        public void NeutralNoticesStayLongerAndTweensAreRestoredAfterwards()
        {
            UITweener[] tweens = notices.GetComponents<UITweener>();
            float[] durations = tweens.Select(t => t.duration).ToArray();
            float wait(float factor) => tweens.Select((t, i) => durations[i] * factor + t.delay).Max();

            notices.StartNotice(Note("x", "X"));
            Assert.Equal(wait(1.5f), notices.waitseconds, 3);
            Host.RunUntilIdle();
            notices.StartNotice(Note("playingGuide01", "G"), 0, null, null, 0);
            Assert.Equal(wait(2.5f), notices.waitseconds, 3);
            Host.RunUntilIdle();
            // A coloured notice keeps the durations; an empty replacement leaves the placeholder.
            notices.StartNotice(Note("y", "Y &value1&"), 0, null, string.Empty, 1);
            Assert.Equal(wait(1f), notices.waitseconds, 3);
            Assert.Equal("Y &value1&", notices.noticeText.text);
            Host.RunUntilIdle();

            Assert.Equal(durations, tweens.Select(t => t.duration).ToArray());
        }

        [Fact]
        public void BattleStartsWithAFifthOfMana()
        {
            // The shipped player, without spells (a spell may act at the battle's start).
            Player self = new Player();
            self.day = 2;
            self.jsonNode["spells"] = J("{}");
            scene.Game.Init(self);
            self.health = 40;
            Host.RunUntilIdle();
            Player opponent = P("{'ai':'1','atlas':'npc','sprite':'x','healthBase':'80','health':'1','manaBase':'50'}");

            scene.Game.objBattle.SetActive(true);
            scene.Battle.Init(opponent);

            // Both sides start with a fifth of their maximum mana; only the NPC is healed to full.
            Assert.Equal(self.manaMax / 5, self.mana);
            Assert.Equal(opponent.manaMax / 5, opponent.mana);
            Assert.Equal(40, self.health);
            Assert.Equal(80, opponent.health);
        }
    }
}
