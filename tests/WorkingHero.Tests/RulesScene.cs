using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using WorkingHero.Controller;
using WorkingHero.Data;
using WorkingHero.Helper;
using WorkingHero.Start;
using Xunit;
using static WorkingHero.Tests.Rules;

namespace WorkingHero.Tests
{
    /// <summary>
    /// Rules that need the scene: NoticeHelper (its tweens, mask and label), IAPurchase, and the
    /// battle's starting mana and victory experience.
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

        static string Text(string id)
        {
            return GameController.notices.GetNoticeById(id).text;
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

        /// <summary>Runs a purchase with nothing else playing; returns the notice it showed.</summary>
        string Buy(System.Action purchase)
        {
            notices.noticeText.text = string.Empty;
            purchase();
            string shown = notices.noticeText.text;
            Host.RunUntilIdle();
            return shown;
        }

        [Fact]
        public void UnpaidPurchaseChangesNothingAndSaysSo()
        {
            Player player = scene.Game.player = P("{'day':'3'}");
            var gem = new Item(J("{'id':'gem','packageQty':'5','productIdentifier':'p.gem'}"));

            string shown = Buy(() => scene.Game.popupItem.GetComponent<IAPurchase>().BuyItem(gem));

            Assert.Equal(Text("IAP_failed"), shown);
            Assert.Equal(string.Empty, player.Get<string>("items.gem.id"));
            Assert.Equal(0, player.Get("items.gem.count"));
            Assert.False(PlayerPrefs.HasKey("save_" + SystemInfo.deviceUniqueIdentifier));
        }

        [Fact]
        public void PaidPurchaseAddsTheItemSavesAndFeedsTheLimit()
        {
            Player player = scene.Game.player = P("{'day':'3'}");
            var shop = scene.Game.popupItem.GetComponent<PopupItemHelper>();
            shop.gameController = scene.Game;
            var gem = new Item(J("{'id':'gem','packageQty':'5','productIdentifier':'p.gem'}"));
            var pass = new Item(J("{'id':'pass','purchaseLimit':'1','productIdentifier':'p.pass'}"));
            var shown = new List<string>();

            Store.Billing.AnswerPaid = true;
            try
            {
                foreach (Item item in new[] { gem, gem, pass, pass })
                {
                    shown.Add(Buy(() => shop.OnPurchase(item)));
                }
            }
            finally
            {
                Store.Billing.AnswerPaid = false;
            }

            // purchasedQty rises by packageQty (or 1), count by 1 per purchase; the limit reads count.
            string thanks = Text("IAP_thanks");
            Assert.Equal(new[] { thanks, thanks, thanks, Text("itemPurchaseLimit") }, shown);
            Assert.Equal("gem", player.Get<string>("items.gem.id"));
            Assert.Equal(10, player.Get("items.gem.purchasedQty"));
            Assert.Equal(2, player.Get("items.gem.count"));
            Assert.Equal(1, player.Get("items.pass.purchasedQty"));
            Assert.Equal(1, player.Get("items.pass.count"));
            // Saved to the file: setting the path again reads it back from disk.
            PlayerPrefs.FilePath = PlayerPrefs.FilePath;
            var saved = new Player(JSON.Parse(PlayerPrefs.GetString("save_" + SystemInfo.deviceUniqueIdentifier)));
            Assert.Equal(10, saved.Get("items.gem.purchasedQty"));
            Assert.Equal(1, saved.Get("items.pass.count"));
        }

        [Fact]
        public void BattleStartsWithAFifthOfManaAndVictoryScalesTheExperience()
        {
            // The shipped player, without spells (a spell may act at the battle's start).
            Player self = new Player();
            self.day = 2;
            self.jsonNode["spells"] = J("{}");
            scene.Game.Init(self);
            self.mind = 20;
            self.battleExperiencePercentExtra = 10;
            self.health = 40;
            Host.RunUntilIdle();
            int experience = self.experience;
            Player opponent = P("{'ai':'1','atlas':'npc','sprite':'x','healthBase':'80','health':'1','manaBase':'50','experience':'50'}");

            scene.Game.objBattle.SetActive(true);
            scene.Battle.Init(opponent);

            // Both sides start with a fifth of their maximum mana; only the NPC is healed to full.
            Assert.Equal(self.manaMax / 5, self.mana);
            Assert.Equal(opponent.manaMax / 5, opponent.mana);
            Assert.Equal(40, self.health);
            Assert.Equal(80, opponent.health);

            // Win: the opponent at 0 health when the quit (two taps) ends the battle.
            Host.RunUntilIdle();
            opponent.health = 0;
            scene.Battle.QuitBattle();
            Host.Step(0.05f);
            scene.Battle.QuitBattle();
            Host.RunUntilIdle();

            // 50 x (20 + 100) / 100 = 60, then 60 x (10 + 100) / 100 = 66, and the notice shows it.
            Assert.Equal(experience + 66, self.experience);
            Assert.Contains(Text("experience").Replace("&value1&", "+66"), log);
        }
    }
}
