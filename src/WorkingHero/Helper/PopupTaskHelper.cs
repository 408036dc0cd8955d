/*
 * Lists today's office tasks and applies the one the player picks. Refresh fills the table from
 * GameController.tasksToday. Each row reads the player's progress under "tasks.<id>.level" and
 * binds its button to OnSelect with the task and that level. OnSelect checks energy and advances
 * the level. On reaching maxLevel it grants the experience and stat rewards and resets the level
 * to 0. It then adjusts mood, runs and clears the finish callback, closes the popup and shows a
 * notice whose callback starts the office action that ends the day.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using WorkingHero.Data;
using WorkingHero.Controller;

namespace WorkingHero.Helper
{
    /// <summary>
    /// Popup task helper.
    /// </summary>
    public class PopupTaskHelper : Helper
    {
        public TableHelper table;
        public Action OnFinishPopup;

        public void Init(Action callback = null)
        {
            base.Init();
            OnFinishPopup = callback;
            this.gameObject.SetActive(true);
            Refresh();
        }

        /// <summary>
        /// 刷新內容
        /// </summary>
        public override void Refresh()
        {
            // 刷新工作列表
            var onTableEntryInit = new EventDelegate(this, "OnTableEntryInit");
            table.Init(GameController.tasksToday.GetCollection<Model>(), onTableEntryInit);
        }

        /// <summary>
        /// 初始化工作列表中的工作
        /// </summary>
        public void OnTableEntryInit(Model entry, List<UILabel> labels, List<UIButton> buttons, List<GameObject> gameObjects, GameObject self)
        {
            var task = new Task(entry.jsonNode);
            int level = gameController.player.Get("tasks." + task.id + ".level");
            // 初始化顯示
            labels[0].text = task.Get<string>("name");
            labels[1].text = task.Get<string>("description");
            // Progress text and bar appear only for tasks with more than one level; single-level
            // tasks hide gameObjects[1].
            if (task.maxLevel > 1)
            {
                labels[2].text = level.ToString() + "/" + task.maxLevel;
                gameObjects[0].GetComponent<UIProgressBar>().value = (float)level / (float)task.maxLevel;
                gameObjects[1].SetActive(true);
            }
            else
            {
                gameObjects[1].SetActive(false);
            }

            // 初始化按鈕
            var onSelect = new EventDelegate(this, "OnSelect");
            onSelect.parameters[0] = new EventDelegate.Parameter(task);
            // The level read when the row was built is what OnSelect receives and advances.
            onSelect.parameters[1] = new EventDelegate.Parameter(level);
            buttons[0].onClick.Add(onSelect);
        }

        public void OnSelect(Task task, int level)
        {
            gameController.buttonSoundController.PlayBtnOK2();
            // The check passes when energy is at least the negation of energyAction. With
            // energyAction -10, energy 9 shows the insufficient-energy notice and returns before
            // any change.
            if (gameController.player.energy < -gameController.player.energyAction)
            {
                gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("insufficientEnergy"));
                return;
            }

            var player = gameController.player;
            // 計算此次工作可取得工作經驗
            int exp = task.workExperience * (100 + GetWorkExperienceExtra(task) + GetMoodBonus() + player.mind) / 100;
            // 下一個工作階級
            if (++level >= task.maxLevel)
            {
                player.workExperience += exp;
                player.healthBase += task.health;
                player.manaBase += task.mana;
                player.attackBase += task.attack;
                player.tackleBase += task.tackle;
                player.Set("tasks." + task.id + ".level", 0);
            }
            else
            {
                player.Set("tasks." + task.id + ".level", level);
            }
            gameController.player.mood += gameController.player.moodOfficeTask;
            gameController.player.lastAction = ActionType.act_office_task;
            // 關閉彈窗
            if (OnFinishPopup != null)
            {
                OnFinishPopup();
                // Cleared after the call so the callback cannot run a second time.
                OnFinishPopup = null;
            }
            gameController.ClosePopup();
            gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("officeTask"), () => {
                // 工作
                gameController.OfficeAction(gameController.EndDay);
            });
        }

        private int GetWorkExperienceExtra(Task task)
        {
            // Types 1 to 3 map to the player's dealing, presentation and meeting extras; any other
            // type gets 0.
            switch (task.taskType)
            {
                case 1:
                    return gameController.player.workDealingExtra;
                case 2:
                    return gameController.player.workPresentationExtra;
                case 3:
                    return gameController.player.workMeetingExtra;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// 獲得當前心情對工作經驗獲得比例的加成
        /// </summary>
        /// <returns></returns>
        private int GetMoodBonus()
        {
            // The mood bracket (mood / 20, capped at 4) scaled by 15, less 30: mood 0 to 19 gives
            // -30, mood 45 gives 0, mood 80 or more gives 30.
            return Math.Min(gameController.player.mood / 20, 4) * 15 - 30;
        }
    }
}
