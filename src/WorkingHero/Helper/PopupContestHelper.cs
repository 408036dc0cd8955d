/*
 * Lists contests and lets the player pay for a battle at the next level. OnTableEntryInit shows a
 * row as locked, open or finished based on the player's contests.<id> data. OnPurchase checks
 * energy and cash, runs the contest's operations and charges the price. It then sets the battle
 * controller's victory and defeat callbacks and starts a battle against the level's npc. Both
 * callbacks end in OnFinishContest, which runs the finish callback once, closes the popup and ends
 * the day.
 */
using UnityEngine;
using System.Collections.Generic;
using WorkingHero.Controller;
using WorkingHero.Data;

namespace WorkingHero.Helper
{
    public class PopupContestHelper : Helper
    {
        /// <summary>
        /// 表
        /// </summary>
        public TableHelper table;
        /// <summary>
        /// 完成弹出框回调
        /// </summary>
        public System.Action OnFinishPopup;
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="callback"></param>
        public void Init(System.Action callback = null)
        {
            base.Init();
            this.OnFinishPopup = callback;
            gameObject.SetActive(true);
            Refresh();
        }
        /// <summary>
        /// 刷新
        /// </summary>
        public override void Refresh()
        {
            EventDelegate onTableEntryInit = new EventDelegate(this, "OnTableEntryInit");
            table.Init(GameController.contests.GetCollection<WorkingHero.Data.Model>(), onTableEntryInit, null);
        }
        /// <summary>
        /// 表内容初始化事件
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="labels"></param>
        /// <param name="buttons"></param>
        /// <param name="gameObjects"></param>
        /// <param name="self"></param>
        public void OnTableEntryInit(WorkingHero.Data.Model entry, List<UILabel> labels, List<UIButton> buttons, List<GameObject> gameObjects, GameObject self)
        {
            Contest contest = new Contest(entry.jsonNode);
            int level = gameController.player.Get<int>("contests." + contest.id + ".level");
            labels[0].text = contest.Get<string>("name");
            // Set before the lock test, so locked rows also get this value, though their bar
            // object is then hidden.
            gameObjects[0].GetComponent<UIProgressBar>().value = (float)level / (float)contest.maxLevel;
            // A contest counts as locked while the player has no stored id under contests.<id>,
            // whatever its level.
            if (string.IsNullOrEmpty(gameController.player.Get<string>("contests." + contest.id + ".id")))
            {
                labels[1].text = contest.Get<string>("lockedDescription");
                gameObjects[0].SetActive(false);
                gameObjects[1].SetActive(false);
                gameObjects[2].SetActive(false);
                gameObjects[3].SetActive(false);
            } else
            {
                if (level < contest.maxLevel)
                {
                    labels[1].text = contest.Get<string>("description");
                    labels[2].text = level + "/" + contest.maxLevel;
                    labels[3].text = string.Format("{0:n0}", contest.Get<decimal>("levels." + level + ".price"));
                    EventDelegate onPurchase = new EventDelegate(this, "OnPurchase");
                    onPurchase.parameters[0] = new EventDelegate.Parameter(contest);
                    // The level is bound now, so the price and the npc used in OnPurchase belong
                    // to the level shown.
                    onPurchase.parameters[1] = new EventDelegate.Parameter(level);
                    buttons[0].onClick.Add(onPurchase);
                    gameObjects[1].SetActive(true);
                    gameObjects[2].SetActive(false);
                    gameObjects[3].SetActive(true);
                }
                else
                {
                    labels[1].text = contest.Get<string>("maxLevelDescription");
                    gameObjects[1].SetActive(true);
                    gameObjects[2].SetActive(true);
                    gameObjects[3].SetActive(false);
                }
            }
        }
        /// <summary>
        /// 购买按钮回调事件
        /// </summary>
        /// <param name="contest"></param>
        public void OnPurchase(Contest contest, int level)
        {
            gameController.buttonSoundController.PlayBtnPurchase();
            // 是否体力不够，则提示体力不够
            if (gameController.player.energy < -gameController.player.energyAction)
            {
                gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("insufficientEnergy"));
                return;
            }

            // 是否钱不够，则提示钱不够
            decimal price = contest.Get<decimal>("levels." + level + ".price");
            if (price > gameController.player.cash)
            {
                gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("insufficientCash"));
                return;
            }
            // These operations run before the battle, so they apply whether it is won or lost, and
            // the price is also charged either way.
            foreach (Operation operation in contest.operations)
            {
                operation.Execute(gameController.player, contest.variables, new Model(contest.jsonNode));
            }
            gameController.player.cash -= (int)price;
            // The callbacks are set before GoBattle, so they are in place when the battle ends.
            gameController.battleController.victoryCallback = delegate
            {
                foreach (Operation operation in contest.levelOperations)
                {
                    operation.Execute(gameController.player, contest.variables, new Model(contest.jsonNode));
                }
                // The level is read after levelOperations have run, so maxLevelOperations run only
                // when that level equals maxLevel, for example 3 of 3.
                if (gameController.player.Get<int>("contests." + contest.id + ".level") == contest.maxLevel)
                {
                    foreach (Operation operation in contest.maxLevelOperations)
                    {
                        operation.Execute(gameController.player, contest.variables, new Model(contest.jsonNode));
                    }
                }
                OnFinishContest();
            };
            gameController.battleController.defeatCallback = delegate {
                OnFinishContest();
            };
            gameController.player.lastAction = 22;
            gameController.Action();
            gameController.GoBattle(contest.Get<string>("levels." + level + ".npc"));
        }

        public void OnFinishContest()
        {
            if (OnFinishPopup != null)
            {
                OnFinishPopup();
                // Cleared after one call, so a second finish cannot run it again.
                OnFinishPopup = null;
            }
            gameController.ClosePopup();
            gameController.EndDay(); // 确保每次比试后前进一天
        }
    }
}
