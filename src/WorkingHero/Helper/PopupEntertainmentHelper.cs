/*
 * Lists entertainments and applies one at most once per week. Each row binds its button to OnUse
 * with its Entertainment. OnUse rejects a repeat in the same week, then hands the effects to
 * adManager as finishedCallback and asks it to show a rewarded ad. That callback applies the
 * operations, shows the entertainment's notice, records the week and saves the player.
 */
using UnityEngine;
using System.Collections.Generic;
using WorkingHero.Controller;
using WorkingHero.Data;

namespace WorkingHero.Helper
{
    public class PopupEntertainmentHelper : Helper
    {
        /// <summary>
        /// 表
        /// </summary>
        public TableHelper table;
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="callback"></param>
        public void Init(System.Action callback = null)
        {
            // The callback argument is not stored, so this popup has no finish callback.
            base.Init();
            gameObject.SetActive(true);
            Refresh();
        }
        /// <summary>
        /// 刷新
        /// </summary>
        public override void Refresh()
        {
            EventDelegate onTableEntryInit = new EventDelegate(this, "OnTableEntryInit");
            table.Init(GameController.entertainments.GetCollection<WorkingHero.Data.Model>(), onTableEntryInit, null);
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
            Entertainment entertainment = new Entertainment(entry.jsonNode);
            labels[0].text = entertainment.name;
            labels[1].text = entertainment.description;
            EventDelegate onUse = new EventDelegate(this, "OnUse");
            onUse.parameters[0] = new EventDelegate.Parameter(entertainment);
            buttons[0].onClick.Add(onUse);
        }
        /// <summary>
        /// 选择按钮回调事件
        /// </summary>
        /// <param name="entertainment"></param>
        public void OnUse(Entertainment entertainment)
        {
            gameController.buttonSoundController.PlayBtnPurchase();
            // 是否同一周内使用过，则提示
            if (gameController.player.weekHomeEntertainment == gameController.player.week)
            {
                // weekHomeEntertainment is set only inside the ad callback below, so a use counts
                // for the week only once its effects have been applied.
                gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("homeEntertainmentSameWeek"));
                return;
            }
            gameController.adManager.finishedCallback = delegate {
                // With notices disabled, any StartNotice call made by the operations shows nothing
                // and runs its callback at once. Only the notice at the end is shown.
                gameController.noticeHelper.enabled = false;
                foreach (Operation operation in entertainment.operations)
                {
                    operation.Execute(gameController.player, entertainment.variables, new WorkingHero.Data.Model(entertainment.jsonNode));
                }
                gameController.noticeHelper.enabled = true;
                gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById(entertainment.id), 0);
                gameController.player.weekHomeEntertainment = gameController.player.week;
                // 保存存档
                PlayerPrefs.SetString("save_" + SystemInfo.deviceUniqueIdentifier, gameController.player.jsonNode.ToString());
                // The whole player jsonNode is written under a key made from save_ plus the device
                // identifier, and PlayerPrefs.Save writes it to disk.
                PlayerPrefs.Save();
            };
            // Nothing on the player changes until adManager invokes finishedCallback.
            gameController.adManager.CheckShowRewardedAd(true);
        }
    }
}
