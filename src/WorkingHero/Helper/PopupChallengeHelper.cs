/*
 * Lists the challenges, counts how many are finished and starts one. Refresh zeroes both counters,
 * and the table then calls OnTableEntryInit for each row, which adds to the counters and redraws
 * the totals and the progress bar. OnSelect checks energy, experience and level, and takes the
 * experience cost. It then picks a weighted random incident from the challenge's pool, records it
 * on the player and opens it, and finally ends the day through OfficeAction.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using WorkingHero.Data;
using WorkingHero.Controller;

namespace WorkingHero.Helper
{
    public class PopupChallengeHelper : Helper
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
        /// 总励志值
        /// </summary>
        int challengesTotal;
        /// <summary>
        /// 完成歷練值
        /// </summary>
        int challengesCompleted;
        /// <summary>
        /// 標籤總共
        /// </summary>
        public UILabel lblChallengesTotal;
        /// <summary>
        /// 標籤完成
        /// </summary>
        public UILabel lblChallengesCompleted;
        /// <summary>
        /// 進度條
        /// </summary>
        public UIProgressBar progressBar;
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
            challengesTotal = 0;
            challengesCompleted = 0;
            // Shows 0 and 0 until rows are built, since the counters grow only inside
            // OnTableEntryInit.
            RefreshMeta();
            EventDelegate onTableEntryInit = new EventDelegate(this, "OnTableEntryInit");
            table.Init(GameController.challenges.GetCollection<WorkingHero.Data.Model>(), onTableEntryInit, null);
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
            Challenge challenge = new Challenge(entry.jsonNode);
            labels[0].text = challenge.Get<string>("name");
            // A challenge that needs a higher workPosition than the player's is shown locked with
            // no button. It still counts toward the total but never as completed.
            if (challenge.workPosition > gameController.player.workPosition)
            {
                labels[1].text = challenge.Get<string>("lockMessage");
                gameObjects[0].SetActive(false);
                gameObjects[1].SetActive(false);
                buttons[0].gameObject.SetActive(false);
            } else {
                int level = gameController.player.Get<int>("challenges." + challenge.id + ".level");
                labels[1].text = challenge.Get<string>("description");
                if (level < challenge.maxLevel)
                {
                    labels[2].text = challenge.Get<string>("experience");
                    buttons[0].gameObject.SetActive(true);
                    gameObjects[0].SetActive(true);
                    gameObjects[1].SetActive(false);
                    EventDelegate onSelect = new EventDelegate(this, "OnSelect");
                    onSelect.parameters[0] = new EventDelegate.Parameter(challenge);
                    buttons[0].onClick.Add(onSelect);
                }
                else {
                    buttons[0].gameObject.SetActive(false);
                    gameObjects[0].SetActive(false);
                    gameObjects[1].SetActive(true);
                    // Only rows at maxLevel count as completed; for example, 1 of 4 rows gives a
                    // bar of 0.25.
                    challengesCompleted++;
                }
            }
            
            challengesTotal++;
            // Redrawn after each row, so the labels keep up with the counts while the table fills.
            RefreshMeta();
        }

        /// <summary>
        /// 歷練元數據的刷新
        /// </summary>
        void RefreshMeta()
        {
            lblChallengesTotal.text = challengesTotal.ToString();
            lblChallengesCompleted.text = challengesCompleted.ToString();
            // Before any row is built both counters are zero, and the bar shows 0.
            progressBar.value = challengesTotal > 0 ? (float)challengesCompleted / (float)challengesTotal : 0f;
        }
        /// <summary>
        /// 选择按钮回调事件
        /// </summary>
        /// <param name="challenge"></param>
        public void OnSelect(Challenge challenge)
        {
            gameController.buttonSoundController.PlayBtnOK2();
            // 是否体力不够，则提示体力不够
            if (gameController.player.energy < -gameController.player.energyAction)
            {
                gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("insufficientEnergy"));
                return;
            }

            // 是否经验不够，则提示经验不够
            if (challenge.Get<int>("experience") > gameController.player.experience)
            {
                gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("insufficientExperience"));
                return;
            }

            // 是否级数已满，则提示级数已满
            if (gameController.player.Get<int>("challenges." + challenge.id + ".level") >= challenge.maxLevel)
            {
                gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("maxLevel"));
                return;
            }
            // The cost is taken only after all three checks pass, and the popup is hidden before
            // the draw.
            gameController.player.experience -= challenge.Get<int>("experience");
            gameObject.SetActive(false);
            int weightTotal = 0;
            IncidentCollection challengeIncidents = GameController.challengeIncidents;
            List<Incident> candidates = new List<Incident>();
            Incident incident = null;
            // Candidates are incidents of the same pool that are not yet closed for this player
            // and that pass Validate. weightTotal is the sum of their rates.
            foreach (Incident challengeIncident in challengeIncidents.collection.Where(
                i => i.pool == challenge.pool && gameController.player.Get<int>("challengeIncidents." + i.id + ".closed") < 1))
            {
                if (challengeIncident.Validate(gameController.player))
                {
                    weightTotal += challengeIncident.rate;
                    candidates.Add(challengeIncident);
                }
            }

            // 按权重随机抽取其中之一
            int roll = Random.Range(1, weightTotal + 1);
            // Unity's int Random.Range excludes its max, so the roll lies in 1..weightTotal. For
            // example, rates 3 and 1 give a roll from 1 to 4, and walking the running sums picks
            // the candidate whose range holds the roll, with chances 3/4 and 1/4.
            int weightNow = 0;
            System.Random rnd = new System.Random();
            // The order is shuffled before the walk, but each candidate keeps a chance of rate
            // over weightTotal. With no candidates, nothing matches and incident stays null.
            foreach (var candidate in candidates.OrderBy(x => rnd.Next()))
            {
                weightNow += candidate.rate;
                if (roll <= weightNow)
                {
                    incident = candidate;
                    break;
                }
            }

            gameController.player.lastAction = 17;
            // 是否获得到事件，则记录事件并执行此事件
            if (incident != null)
            {
                gameController.player.Set("challengeIncidents." + incident.id + ".id", incident.id);
                gameController.player.Set("challengeIncidents." + incident.id + ".pool", incident.pool);
                gameController.player.Set("challengeIncidents." + incident.id + ".count", gameController.player.Get<int>("challengeIncidents." + incident.id + ".count") + 1);
                // closed is set to 1 for onceOnly incidents, so the pool filter above skips them
                // from then on; count grows on every pick.
                gameController.player.Set("challengeIncidents." + incident.id + ".closed", incident.Get<bool>("onceOnly") ? 1 : 0);
                // The day ends through OfficeAction only in the incident's callback.
                gameController.OpenTriggerIncident(incident, () => {
                    gameController.OfficeAction(gameController.EndDay);
                });
            }
            else {
                gameController.OfficeAction(gameController.EndDay);
            }
            // These lines run after OpenTriggerIncident or OfficeAction has been called.
            if (OnFinishPopup != null)
            {
                OnFinishPopup();
                OnFinishPopup = null;
            }
            gameController.ClosePopup();
        }
    }
}
