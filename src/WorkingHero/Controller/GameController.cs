/*
 * Runs a day-by-day life simulation in a Unity scene and owns its screens, popups, music and save
 * slots. Init loads the static data collections, starts a once-a-second tick and a server-time
 * fetch, then begins either the opening slides or a normal day. During a day, player actions
 * change stats through Action and OfficeAction; OfficeAction may first fire a weighted random
 * incident, and the action's callback then runs EndDay. EndDay passes control through
 * WorkAssessment, WeeklyAction, MonthlyAction, UpdateIcons and EndingAction by notice callbacks,
 * and ends by either playing an ending or advancing the day and calling StartDay again. All popups
 * share one container: openPopupCallBack and closePopupCallBack queue work for after its tweens
 * finish, and the pressedAction flag blocks repeated presses until a popup, a close or a location
 * transition clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using WorkingHero.Data;
using WorkingHero.Helper;

namespace WorkingHero.Controller {
    /// <summary>
    /// A MonoBehaviour that keeps the day loop, the location switching and the popup stack for one
    /// Player; most public methods are wired to UI buttons or called back from notice and popup
    /// helpers.
    /// </summary>
    public class GameController : MonoBehaviour {

        #region Variable
        /// <summary>
        /// The live game state. Init sets it and links it back to this controller, ExitToMainMenu
        /// sets it to null, and OnApplicationFocus does nothing while it is null.
        /// </summary>
        public Player player;
        public Player previousPlayer;
        public BattleController battleController;

        /// <summary>
        /// Static, so there is one copy of each collection for the type and any code can read it as
        /// GameController.x. InitGameData rebuilds them on each Init.
        /// </summary>
        public static IncidentCollection incidents;
        public static IncidentCollection assessmentIncidents;
        public static EquipmentCollection equipments;
        public static BookCollection books;
        public static FoundationCollection foundations;
        public static SpellCollection spells;
        public static StyleCollection styles;
        /// <summary>
        /// SetTasksToday replaces tasks with the full task list on each office day and puts the
        /// selected subset into tasksToday.
        /// </summary>
        public static TaskCollection tasks;
        public static TaskCollection tasksToday;
        public static ChallengeCollection challenges;
        public static IncidentCollection challengeIncidents;
        public static IncidentCollection stories;
        public static ContestCollection contests;
        public static NoticeCollection notices;
        public static ItemCollection items;
        public static EntertainmentCollection entertainments;
        public static WorkPositionCollection positions;
        public static TitleCollection titles;
        public static NpcCollection npcs;
        public static EndingCollection endings;
        /// <summary>
        /// Played forward when a day starts and reversed when it ends; callers wait for the longest
        /// duration among them.
        /// </summary>
        public UITweener[] nextDayEffects;
        /// <summary>
        /// Reversed to cover the screen before a location switch and played forward to reveal the
        /// new location afterwards.
        /// </summary>
        public UITweener[] resetLocationEffects;
        /// <summary>
        /// Blocks input during transitions and end-of-day processing; OpenStartDayEffect and
        /// OpenResetLocationEffect hide it again.
        /// </summary>
        public GameObject disableMask;
        public Transform blackMask;
        /// <summary>
        /// Init sets this to true on every call, so on day 1 the opening slides always play.
        /// </summary>
        public bool playIntro = true;
        /// <summary>
        /// The number of the next opening slide, formatted with two digits in its sprite name, so 1
        /// looks up "opening01".
        /// </summary>
        private int openingIndex = 1;
        /// <summary>
        /// The day on which an ad check is next due; Init and StartDay set it 15 to 20 days ahead,
        /// because Random.Range with int bounds never returns the upper bound.
        /// </summary>
        private int playAdDay;
        public bool showAd;

        public ADManager adManager;

        public enum Locations { Home, Office, Field, Battle };
        public Locations location;
        /// <summary>
        /// Set while the quit notice is showing, so a second Escape during that notice quits the
        /// application.
        /// </summary>
        private bool isPaused;
        /// <summary>
        /// Seconds counted since player.time last advanced; UpdateEnergyOnTimeChanged sets it back
        /// to zero when energy is granted.
        /// </summary>
        private int ticks;
        /// <summary>
        /// Seconds counted since the stored server time was last brought forward;
        /// SaveServerTimeToPlayerPref adds them to the stored value and resets them.
        /// </summary>
        private int currentSessionTicks;
        public MainController mainController;
        public GameObject objGamePanel;
        public GameObject objNoticePanel;
        public GameObject endDayMask;
        public bool isWorkingDay;
        public GameObject objOffice;
        public GameObject objHome;
        public GameObject objField;
        public GameObject objBattle;
        public GameObject objHomeBannerUpgraded;
        public UILabel lblDay;
        public UILabel lblRound;
        public UILabel lblLocation;
        public UILabel lblTitle;
        public List<LabelHelper> labels;
        public List<SliderHelper> sliders;
        public GameObject objEnergyBar;
        public GameObject objManaBar;
        public GameObject popup;
        public GameObject popupBg;
        public GameObject popupBgOffice;
        public GameObject popupBgField;
        public List<GameObject> popups;
        public GameObject popupStatus;
        public GameObject popupBattleStatus;
        public GameObject popupIncident;
        public GameObject popupItem;
        public GameObject popupPractice;
        public GameObject popupTask;
        public GameObject popupChallenge;
        public GameObject popupContest;
        public GameObject popupBook;
        public GameObject popupEquipment;
        public GameObject popupLearning;
        public GameObject popupHomeHea;
        public GameObject objItemButton;
        public GameObject objStatusButton;
        public GameObject message;
        public UILabel messageTitle;
        public UILabel messageContent;
        public NoticeHelper noticeHelper;
        public BarEffectHelper healthbar;
        public BarEffectHelper energybar;
        public Action onIncidentResultConfirmed;
        public GameObject topBar;
        public GameObject objWorkStatus;
        public GameObject objPersonalStatus;
        [SerializeField]
        private List<EffectDictionary> EffectList;
        public Dictionary<string, EffectHelper> effectList;
        /// <summary>
        /// openPopupCallBack runs once after the popup container has finished opening.
        /// closePopupCallBack runs once after it has closed, which lets a request made while a
        /// popup is open wait until the close.
        /// </summary>
        public Action effectCallBack;
        public Action noticeCallBack;
        public Action openPopupCallBack;
        public Action closePopupCallBack;
        public AudioClip normalBg1;
        public AudioClip normalBg2;
        public AudioClip fieldBg;
        public AudioClip battleBg1;
        public AudioClip battleBg2;
        public ButtonSoundController buttonSoundController;
        public GameObject incidentTrigger;
        public UM_ADHelper um_ADHelper;
        public UIPanel endingPanel;
        public GameObject endingMask;
        public GameObject endingSprite;
        public GameObject endingFinaleSprite;
        public UIPanel openingPanel;
        public GameObject openingMask;
        public GameObject openingSprite;
        public UIPanel instructionPanel;
        public GameObject instructionSprite;
        /// <summary>
        /// The location object that was active before the last ResetLocation, or null if none was.
        /// GoOffice and GoHome play their slide-in only when arriving from somewhere else.
        /// </summary>
        private GameObject lastLocation;
        public TweenPosition homeAction;
        public TweenPosition officeAction;
        public GameObject objBars;
        /// <summary>
        /// The double-press guard: guarded buttons return early while it is true. ActivePopup,
        /// ClosePopup, DeactivePopup, OpenResetLocationEffect and the PressedAction setter clear
        /// it.
        /// </summary>
        private bool pressedAction;
        /// <summary>
        /// The location whose music is playing, so that moving between home and office does not
        /// restart the shared track.
        /// </summary>
        private GameObject lastBg;

        #endregion

        #region System Function

        /// <summary>
        /// Escape has three outcomes. It closes an ordinary popup; it quits if the quit notice is
        /// already showing; otherwise it saves the server time and shows the quit notice.
        /// </summary>
        void Update() {
            if (Input.GetKeyDown(KeyCode.Escape)) {
                // Incident popups show the field or office background, so Escape leaves them open
                // and the player has to answer them.
                if (popup.activeInHierarchy && !popupBgField.activeSelf && !popupBgOffice.activeSelf) {
                    ClosePopup();
                } else if (noticeHelper.isPlaying && isPaused) {
                    Application.Quit();
                } else {
                    isPaused = true;
                    // The session's seconds are saved before the quit notice, so they are kept
                    // whether or not the player confirms the quit.
                    SaveServerTimeToPlayerPref();
                    print("On ApplicationQuit Server Time: " + PlayerPrefs.GetInt("server_time"));
                    noticeHelper.StartNotice(notices.GetNoticeById("quit"), () => {
                        isPaused = false;
                   });
                }
            }
        }

        /// <summary>
        /// Losing focus stops the tick and folds this session's seconds into the stored server
        /// time. Regaining focus restarts the tick and fetches the server time again, so energy is
        /// granted for the time spent away.
        /// </summary>
        void OnApplicationFocus(bool focus) {
            if (player == null) {
                return;
            }
            //判斷程式視窗目前的狀態
            if (focus) {
                // The repeating UpdateTime is cancelled before it is restarted, so only one
                // schedule ever runs.
                CancelInvoke("UpdateTime");
                InvokeRepeating("UpdateTime", 0f, 1f);
                StartCoroutine(UpdateTimeFromServer());
            } else {
                CancelInvoke("UpdateTime");
                SaveServerTimeToPlayerPref();
                print("OnApplicationFocus Lose Server Time: " + PlayerPrefs.GetInt("server_time"));
            }
        }

        /// <summary>
        /// Fetches XML from a time service and reads the time attribute of its timestamp element.
        /// Energy is granted for the seconds between the stored value and the fetched one, and the
        /// fetched value is then stored. An empty response changes nothing.
        /// </summary>
        private IEnumerator UpdateTimeFromServer() {
            print("On UpdateTimeFromServer Server Time Connecting: " + PlayerPrefs.GetInt("server_time"));
            WWW www = new WWW("http://nist.time.gov/actualtime.cgi?lzbc=siqm9b");
            yield return www;
            if (www != null && !string.IsNullOrEmpty(www.text)) {
                XmlDocument xmldoc = new XmlDocument();
                // With no resolver set, the parser fetches no external resources that the response
                // refers to.
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(www.text);

                try {
                    print("On UpdateTimeFromServer Server Time Before: " + PlayerPrefs.GetInt("server_time"));
                    // The first ten characters are parsed as a seconds count; for example,
                    // 1500000000123456 gives 1500000000.
                    int serverTime = Convert.ToInt32(xmldoc["timestamp"].GetAttribute("time").Substring(0, 10));
                    // On the very first fetch there is no stored time, so the value is only stored
                    // and no energy is granted.
                    if (PlayerPrefs.HasKey("server_time")) {
                        int savedServerTime = PlayerPrefs.GetInt("server_time");
                        UpdateEnergyOnTimeChanged(savedServerTime, serverTime);
                    }
                    PlayerPrefs.SetInt("server_time", serverTime);
                    PlayerPrefs.Save();
                    print("On UpdateTimeFromServer Server Time After: " + PlayerPrefs.GetInt("server_time"));
                } catch (Exception ex) {
                    print("Failed to load time from Internet: " + ex.Message);
                    StartCoroutine(UpdateTimeFromServer());
                }
            }
        }

        /// <summary>
        /// Runs once a second through InvokeRepeating. Because ticks is passed as the gap between
        /// player.time and player.time + ticks, energy is granted once ticks reaches the recovery
        /// duration.
        /// </summary>
        private void UpdateTime() {
            currentSessionTicks++;
            ticks++;
            UpdateEnergyOnTimeChanged(player.time, player.time + ticks);
        }

        /// <summary>
        /// Grants energyRecoverRate for each whole recovery duration that has elapsed, using
        /// integer division. With a duration of 300, a rate of 2 and 650 elapsed seconds, 650 / 300
        /// = 2 steps, so energy rises by 4. The remaining 50 seconds are not carried over, because
        /// ticks is reset afterwards.
        /// </summary>
        private void UpdateEnergyOnTimeChanged(int savedTicks, int newTicks) {
            int elapseTicks = newTicks - savedTicks;
            if (elapseTicks >= player.energyRecoverDurationInSecond) {
                player.energy += elapseTicks / player.energyRecoverDurationInSecond * player.energyRecoverRate;
                player.time += ticks;
                ticks = 0;
            }
        }

        /// <summary>
        /// Estimates the current server time by adding the seconds counted this session to the last
        /// stored value. The counter is then reset so the same seconds are never added twice.
        /// </summary>
        private void SaveServerTimeToPlayerPref() {
            PlayerPrefs.SetInt("server_time", PlayerPrefs.GetInt("server_time") + currentSessionTicks);
            PlayerPrefs.Save();
            currentSessionTicks = 0;
        }

        /// <summary>
        /// Uploads the archived saves save_&lt;device&gt;_00, _01 and so on, one at a time and
        /// waiting for each, and stops at the first missing index. The uploaded flag is set only if
        /// every upload succeeded; when there are no archives it is set at once.
        /// </summary>
        private IEnumerator UploadEndingSave() {
            int saveIndex = 0;
            bool allSuccess = true;
            while (PlayerPrefs.HasKey("save_" + SystemInfo.deviceUniqueIdentifier + "_" + saveIndex.ToString("00"))) {
                yield return StartCoroutine(mainController.Upload(PlayerPrefs.GetString("save_" + SystemInfo.deviceUniqueIdentifier + "_" + saveIndex.ToString("00")), null));
                if (!mainController.uploadSuccess) {
                    allSuccess = false;
                }
                saveIndex++;
            }
            if (allSuccess) {
                PlayerPrefs.SetInt("EndingSaveUploaded", 1);
            }
        }

        #endregion

        #region Data Initialization

        /// <summary>
        /// The order matters: player must be set before anything reads it, and the data collections
        /// must exist before the UI helpers and the day start look up notices, positions and tasks.
        /// </summary>
        public void Init(Player player) {
            this.player = player;
            this.player.gameController = this;
            // BattleController is expected on the same GameObject, and Start also reads it for the
            // sound volume.
            battleController = gameObject.GetComponent<BattleController>();

            // While the flag is missing, earlier archives are uploaded again on every Init;
            // ExitToMainMenu deletes the flag after a failed upload.
            if (!PlayerPrefs.HasKey("EndingSaveUploaded")) {
                StartCoroutine(UploadEndingSave());
            }

            InvokeRepeating("UpdateTime", 0f, 1f);
            StartCoroutine(UpdateTimeFromServer());

            InitGameData();
            InitUIComponents();
            playIntro = true;
            openingIndex = 1;
            showAd = true;
            adManager.Init();
            // A new game on day 1 shows the opening slides with the office behind them, and
            // StartDay is called when the last slide appears.
            if (player.day == 1 && playIntro) {
                StartFirstDay();
                objOffice.SetActive(true);
                PlayBgSound();
            } else {
                StartDay();
            }
            // The first ad check falls 15 to 20 days after the day being loaded, so day 10 gives a
            // value from 25 to 30.
            playAdDay = player.day + UnityEngine.Random.Range(15, 21);
        }

        /// <summary>
        /// Creates every shared collection anew. Three incident pools are read from their own JSON
        /// files, while the others use their default constructors. tasks and tasksToday are left to
        /// SetTasksToday.
        /// </summary>
        private void InitGameData() {
            incidents = new IncidentCollection();
            equipments = new EquipmentCollection();
            books = new BookCollection();
            foundations = new FoundationCollection();
            spells = new SpellCollection();
            styles = new StyleCollection();
            challenges = new ChallengeCollection();
            challengeIncidents = new IncidentCollection("Data/incidents_challenge.json");
            assessmentIncidents = new IncidentCollection("Data/incidents_assessment.json");
            stories = new IncidentCollection("Data/incidents_field.json");
            contests = new ContestCollection();
            notices = new NoticeCollection();
            items = new ItemCollection();
            entertainments = new EntertainmentCollection();
            positions = new WorkPositionCollection();
            titles = new TitleCollection();
            npcs = new NpcCollection();
            endings = new EndingCollection();
        }

        /// <summary>
        /// Without finish, it shows the opening panel and starts the first slide change; with
        /// finish set, which happens when the last slide has been reached, it starts the day.
        /// </summary>
        public void StartFirstDay(bool finish = false) {
            if (!finish) {
                openingPanel.alpha = 1;
                openingMask.SetActive(true);
                ChangeOpeningSlide();
            } else {
                StartDay();
            }
        }

        public void ChangeOpeningSlide() {
            StartCoroutine(ChangingOpeningSlide());
        }

        /// <summary>
        /// Each call fades the current slide out with clicks disabled, swaps in the next numbered
        /// sprite and fades it in, and re-enables clicks two seconds after the fade. With opening01
        /// to opening03 in the atlas, showing 03 moves the index to 4. Because 04 is missing, the
        /// mask dims to 0.7 and the day starts behind the last slide. The next click finds no
        /// sprite, fades the mask out, shows the day's guide notice, and hides the panel when that
        /// notice closes.
        /// </summary>
        private IEnumerator ChangingOpeningSlide() {
            openingSprite.GetComponent<BoxCollider>().enabled = false;
            openingSprite.GetComponentInChildren<UILabel>().enabled = false;
            UITweener tween = openingSprite.GetComponent<TweenAlpha>();
            tween.PlayReverse();
            yield return new WaitForSeconds(tween.duration + tween.delay);

            UISprite uiSprite = openingSprite.GetComponent<UISprite>();
            if (uiSprite.atlas.GetSprite("opening" + openingIndex.ToString("00")) != null) {
                uiSprite.spriteName = "opening" + openingIndex.ToString("00");
                openingIndex++;
                tween.PlayForward();
                if (uiSprite.atlas.GetSprite("opening" + openingIndex.ToString("00")) == null) {
                    openingMask.GetComponent<TweenAlpha>().to = 0.7f;
                    openingMask.GetComponent<TweenAlpha>().PlayForward();
                    openingSprite.transform.FindChild("Background").gameObject.SetActive(false);
                    StartFirstDay(true);
                }
                yield return new WaitForSeconds(tween.duration + tween.delay + 2);
                openingSprite.GetComponent<BoxCollider>().enabled = true;
                openingSprite.GetComponentInChildren<UILabel>().enabled = true;
            } else {
                openingMask.GetComponent<TweenAlpha>().from = 0f;
                openingMask.GetComponent<TweenAlpha>().PlayReverse();
                yield return new WaitForSeconds(openingMask.GetComponent<TweenAlpha>().duration + openingMask.GetComponent<TweenAlpha>().delay);
                noticeHelper.StartNotice(notices.GetNoticeById("playingGuide" + player.day.ToString("00")), () => {
                    openingPanel.alpha = 0f; openingMask.SetActive(false);
                });
            }
        }

        /// <summary>
        /// Sets up one day: full health on day 1, the start-of-day tweens running alongside the
        /// rest as a coroutine, the date label, the location, and then the ad check.
        /// </summary>
        public void StartDay() {
            if (player.day == 1) {
                player.health = player.healthMax;
            }
            StartCoroutine(OpenStartDayEffect());
            SetDayLabel();
            // An ad due on a forced day moves to the next day, as forced days skip the ad check.
            if (player.day == playAdDay && (player.daysForceHome > 0 || player.daysForceWork > 0)) {
                playAdDay++;
            }
            // The post-decrement tests the value before lowering it, so daysForceHome 2 gives two
            // home days. On later days the counter keeps dropping below zero, which the > 0 tests
            // still read as no forced day. daysForceWork is only lowered when the home test fails.
            if (player.daysForceHome-- > 0) {
                StartDayLocation("home");
                noticeHelper.StartNotice(notices.GetNoticeById("forceHome"));
                // Forced days return before the ad check; an ad due on one was moved on above.
                return;
            } else if (player.daysForceWork-- > 0) {
                StartDayLocation("office");
                noticeHelper.StartNotice(notices.GetNoticeById("forceWork"));
                return;
            } else {
                // dayOfWeek 0 and 6 are the weekend days, matching the labels in GetDayOfWeek, so
                // the player stays home.
                if (player.dayOfWeek == 0 || player.dayOfWeek == 6) {
                    StartDayLocation("home");
                } else {
                    StartDayLocation("office");
                }
            }

            // The next ad day moves 15 to 20 days on whether or not showAd allowed the ad.
            if (player.day == playAdDay) {
                if (showAd) {
                    adManager.CheckShowAd();
                }
                playAdDay += UnityEngine.Random.Range(15, 21);
            }
        }

        /// <summary>
        /// The office case picks the day's tasks before GoOffice shows the office. Either case
        /// counts the day. The player is then written to the live save slot save_&lt;device&gt;,
        /// which is separate from the numbered archives; an unknown name only saves.
        /// </summary>
        public void StartDayLocation(string location_name) {
            switch (location_name) {
                case "office":
                    SetTasksToday();
                    GoOffice();
                    player.daysWork++;
                    break;
                case "home":
                    GoHome();
                    player.daysHome++;
                    break;
                default: break;
            }
            print("Salary: " + player.salary + " Penalty: " + player.penalty + " Daily: " + player.dailySalary);
            PlayerPrefs.SetString("save_" + SystemInfo.deviceUniqueIdentifier, player.jsonNode.ToString());
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Tasks above the player's work position are skipped. Tasks the player has already
        /// levelled are always kept, and the remaining places up to maxOfficeTasks are filled by
        /// weighted draws without replacement. Example: one levelled task, a maximum of 3,
        /// candidate A with rate 10 and B with rate 30 make a total of 40. A roll of 25 becomes 15
        /// after A and -15 after B, so B is taken, the total drops to 10, and the next draw takes
        /// A.
        /// </summary>
        private void SetTasksToday() {
            tasks = new TaskCollection();
            var usedTaskArray = new SimpleJSON.JSONArray();
            var candidateArray = new SimpleJSON.JSONArray();
            int totalRate = 0;
            foreach (SimpleJSON.JSONNode jsonNode in tasks.jsonNode.Children) {
                Task task = new Task(jsonNode);
                if (task.workPosition > player.workPosition) {
                    continue;
                }
                if (player.Get("tasks." + task.id + ".level") > 0) {
                    usedTaskArray.Add(jsonNode);
                } else {
                    totalRate += task.rate;
                    candidateArray.Add(jsonNode);
                }
            }
            for (int i = player.maxOfficeTasks - usedTaskArray.Count; i > 0; i--) {
                // Once the candidates are exhausted, the total is 0, Random.Range(1, 1) returns 1
                // and the inner loop finds nothing, so no task is added.
                int randomRate = UnityEngine.Random.Range(1, totalRate + 1);
                foreach (SimpleJSON.JSONNode jsonNode in candidateArray.Children) {
                    Task task = new Task(jsonNode);
                    randomRate -= task.rate;
                    if (randomRate <= 0) {
                        usedTaskArray.Add(jsonNode);
                        totalRate -= task.rate;
                        candidateArray.Remove(jsonNode);
                        break;
                    }
                }
            }
            tasksToday = new TaskCollection(usedTaskArray);
        }

        /// <summary>
        /// Blocks input, closes any popup, and after a notice continues with the work assessment in
        /// the office or straight with the weekly step elsewhere.
        /// </summary>
        public void EndDay() {
            disableMask.SetActive(true);
            endDayMask.SetActive(true);
            ClosePopup();
            if (location == Locations.Office) {
                noticeHelper.StartNotice(1, WorkAssessment);
            } else {
                noticeHelper.StartNotice(1, WeeklyAction);
            }
        }

        /// <summary>
        /// Runs only once experience has reached 100 percent of the position's requirement. The
        /// success chance is 5 + min(4, performance / 20) * 15 percent: performance 45 gives 5 + 2
        /// * 15 = 35, and 80 or more gives 65. At the highest position the failure incident always
        /// opens. WeeklyAction runs after the incident.
        /// </summary>
        public void WorkAssessment() {
            if (player.workExperiencePercent >= 100) {
                int successRange = 5 + Math.Min(4, player.workPerformance / 20) * 15;
                int randomPointer = UnityEngine.Random.Range(0, 100);
                disableMask.SetActive(false);
                OpenTriggerIncident(assessmentIncidents.GetById((randomPointer < successRange && player.workPosition != positions.GetMaxLevel())? "workAssessmentSuccess" : "workAssessmentFailure"), WeeklyAction);
            } else {
                WeeklyAction();
            }
        }

        /// <summary>
        /// On Sundays only, it charges one expense chosen by week % 4 and lowers performance by 2.
        /// Example: week 5, year 2 and position 3 give case 1, so transportation + 200 + 150 is
        /// charged. The noticeHelper is disabled while the stats change and enabled again before
        /// the expense notice, the same bracket used in Action and OfficeAction.
        /// </summary>
        public void WeeklyAction() {
            noticeHelper.enabled = false;
            int amount = 0;
            string weeklyExpenseNoticeId = string.Empty;
            if (player.dayOfWeek == 0) {
                switch (player.week % 4) {
                    case 1:
                        amount = player.transportation + player.year * 100 + player.workPosition * 50;
                        player.cash -= amount;
                        weeklyExpenseNoticeId = "expenseTransportation";
                        break;
                    case 2:
                        amount = player.rent + player.year * 200;
                        player.cash -= amount;
                        weeklyExpenseNoticeId = "expenseRent";
                        break;
                    case 3:
                        amount = player.household + player.workPosition * 100;
                        player.cash -= amount;
                        weeklyExpenseNoticeId = "expenseHousehold";
                        break;
                    case 0:
                        amount = player.utility + player.equipmentAmount * 30;
                        player.cash -= amount;
                        weeklyExpenseNoticeId = "expenseUtilities";
                        break;
                }
                player.workPerformance -= 2;
            }
            noticeHelper.enabled = true;
            if (!string.IsNullOrEmpty(weeklyExpenseNoticeId)) {
                // Shows the amount charged with one decimal place and continues with MonthlyAction
                // when the notice closes.
                noticeHelper.StartNotice(notices.GetNoticeById(weeklyExpenseNoticeId), MonthlyAction, amount.ToString("N1"), 0);
            } else {
                MonthlyAction();
            }
        }

        /// <summary>
        /// On day 30 of the month, salary minus penalty is paid into cash and both are reset;
        /// salary 3000 with penalty 200 adds 2800. The player is also uploaded without waiting.
        /// Either way, the final notice then refreshes the icons in end-of-day mode, which leads on
        /// to EndingAction.
        /// </summary>
        public void MonthlyAction() {
            Action callback = () => {
                noticeHelper.StartNotice(1, () => { StartCoroutine(UpdateIcons(true)); });
            };
            if (player.dayOfMonth == 30) {
                player.cash += (player.salary - player.penalty);
                player.salary = 0;
                player.penalty = 0;
                noticeHelper.StartNotice(notices.GetNoticeById("monthlySalary"), callback, string.Empty, 1);
                StartCoroutine(mainController.Upload(player.jsonNode.ToString(), null));
            } else {
                callback();
            }
        }

        /// <summary>
        /// Checks the endings in collection order, and the first whose Validate passes plays, which
        /// stops the day loop. If none matches, the end-of-day tweens reverse and the day advances.
        /// </summary>
        public void EndingAction() {
            foreach (Ending ending in endings.collection) {
                if (ending.Validate(player, null, new Model(ending.jsonNode))) {
                    disableMask.SetActive(true);
                    endingSprite.GetComponent<UISprite>().spriteName = ending.spriteName;
                    StartCoroutine(PlayEnding());
                    return;
                }
            }
            StartCoroutine(OpenEndDayEffect(() => {
                StartCoroutine(DelayedEndDay(0));
            }));
        }

        #endregion

        #region Event Action

        /// <summary>
        /// The upkeep shared by every office and home action. The fitness band min(fitness, 99) /
        /// 20 runs from 0 to 4. With fitness 65, healthRecoverExtra 1 and healthMax 200, health
        /// rises by 200 * (3 * 2 + 1) / 100 = 14 and mood changes by -8 + 6 = -2. The energy checks
        /// compare energy with -energyAction, so a cost is stored as a negative energyAction.
        /// </summary>
        public void Action() {
            noticeHelper.enabled = false;
            player.energy += player.energyAction;
            player.fitness += player.fitnessAction;
            player.health += player.healthMax * (Math.Min(player.fitness, 99) / 20 * 2 + player.healthRecoverExtra) / 100;
            player.mood += -8 + Math.Min(player.fitness, 99) / 20 * 2;
            player.salary += player.dailySalary;
            // daysNoCash counts consecutive actions with negative cash and goes back to zero as
            // soon as cash is not negative.
            if (player.cash < 0) {
                player.daysNoCash++;
            } else {
                player.daysNoCash = 0;
            }
            player.workRelation -= 2;
            noticeHelper.enabled = true;
        }

        /// <summary>
        /// Scales an incident's base rate by work relation, in bands of 20 from 0 to 4. Neutrality
        /// 1 is scaled by luck percent and gains 15 or 30 percent in bands 3 and 4. Neutrality 2
        /// drops to 70 or 85 percent in bands 0 and 1. Example: rate 20, luck 10 and relation 85
        /// give 20 * 110 / 100 = 22, then 22 * 130 / 100 = 28.
        /// </summary>
        private int GetOfficeIncidentRate(Incident incident) {
            int rate = incident.rate;
            int workRelationRangeIndex = Math.Min(99, player.workRelation) / 20;
            switch (incident.neutraility) {
                case 1:
                    rate = rate * (100 + player.luck) / 100;
                    if (workRelationRangeIndex > 2) {
                        rate = rate * (100 + (workRelationRangeIndex - 2) * 15) / 100;
                    }
                    break;
                case 2:
                    if (workRelationRangeIndex < 2) {
                        rate = rate * (70 + workRelationRangeIndex * 15) / 100;
                    }
                    break;
            }
            return rate;
        }

        /// <summary>
        /// Applies the daily upkeep, then on even days changes performance by the relation band
        /// minus 2, from -2 to +2. A roll from 1 to 100 at or below workExistence fires an
        /// incident, so workExistence 30 gives a 30 percent chance. Candidates must be open, differ
        /// from the last incident and pass Validate.
        /// </summary>
        public void OfficeAction(Action action) {
            Action();
            noticeHelper.enabled = false;
            if (player.day % 2 == 0) {
                player.workPerformance += Math.Min(player.workRelation, 99) / 20 - 2;
            }
            noticeHelper.enabled = true;
            int randomPointer = UnityEngine.Random.Range(1, 101);
            if (randomPointer <= player.workExistence) {
                int totalRate = 0;
                List<Incident> incidentCandidates = new List<Incident>();
                Incident selectedIncident = null;
                foreach (Incident i in incidents.collection.Where(_i => player.Get("incidents." + _i.id + ".closed") < 1)) {
                    if (i.id != player.lastIncidentId && i.Validate(player)) {
                        totalRate += GetOfficeIncidentRate(i);
                        incidentCandidates.Add(i);
                    }
                }
                // The same rate function is summed above and accumulated here, so the roll always
                // falls within the total. Shuffling the candidates varies which incident a given
                // roll lands on.
                randomPointer = UnityEngine.Random.Range(1, totalRate + 1);
                int cumulativeRate = 0;
                System.Random rnd = new System.Random();
                foreach (Incident i in incidentCandidates.OrderBy(x => rnd.Next())) {
                    cumulativeRate += GetOfficeIncidentRate(i);
                    if (randomPointer <= cumulativeRate) {
                        selectedIncident = i;
                        break;
                    }
                }
                // With no incident that can fire, the action goes on at once.
                if (selectedIncident == null) {
                    action();
                    return;
                }
                // The incident is recorded in the player's store. A onceOnly incident gets closed
                // set to 1, which removes it from the candidate filter for good.
                player.Set("incidents." + selectedIncident.id + ".id", selectedIncident.id);
                player.Set("incidents." + selectedIncident.id + ".pool", selectedIncident.pool);
                player.Set("incidents." + selectedIncident.id + ".count", player.Get("incidents." + selectedIncident.id + ".count") + 1);
                player.Set("incidents." + selectedIncident.id + ".closed", selectedIncident.Get<bool>("onceOnly") ? 1 : 0);
                player.lastIncidentId = selectedIncident.id;

                noticeHelper.StartNotice(1, () => {
                    noticeHelper.enabled = false;
                    player.workExistence += player.existenceOfficeIncident;
                    noticeHelper.enabled = true;
                    OpenTriggerIncident(selectedIncident, action);
                });
            } else {
                // Without an incident, workExistence changes by the action amount. The exception
                // is OfficeHea, which marks the last action as Sleep and has already applied its
                // own amount.
                if (player.lastAction != (int)OfficePanelHelper.OfficeControl.Sleep) {
                    noticeHelper.enabled = false;
                    player.workExistence += player.existenceOfficeAction;
                    noticeHelper.enabled = true;
                }
                action();
            }
        }

        /// <summary>
        /// Each office action follows the same order: the double-press guard, an energy check, the
        /// stat changes, a notice, and then OfficeAction with EndDay as the continuation. This one
        /// restores healthPercentOfficeHea percent of the maximum health.
        /// </summary>
        public void OfficeHea() {
            if (pressedAction) {
                return;
            }
            pressedAction = true;
            if (player.energy < -player.energyAction) {
                noticeHelper.StartNotice(notices.GetNoticeById("insufficientEnergy"));
            } else {
                disableMask.SetActive(true);
                player.daysLazy++;
                player.workExistence += player.existenceOfficeHea;
                player.health += player.healthMax * player.healthPercentOfficeHea / 100;
                player.lastAction = (int)OfficePanelHelper.OfficeControl.Sleep;
                noticeHelper.StartNotice(notices.GetNoticeById("officeHea"), () => {
                    OfficeAction(EndDay);
                });
            }
        }

        /// <summary>
        /// Experience gain is mind * 10 * (workPracticeExtra + 100) / 100; mind 6 with an extra of
        /// 20 gives 60 * 120 / 100 = 72.
        /// </summary>
        public void OfficePractice() {
            if (pressedAction) {
                return;
            }
            pressedAction = true;
            if (player.energy < -player.energyAction) {
                noticeHelper.StartNotice(notices.GetNoticeById("insufficientEnergy"));
            } else {
                disableMask.SetActive(true);
                player.daysLazy++;
                player.experience += player.mind * 10 * (player.workPracticeExtra + 100) / 100;
                player.lastAction = (int)OfficePanelHelper.OfficeControl.Practice;
                // As the other popups' actions do, the practice popup closes, so an incident can
                // open its own.
                ClosePopup();
                noticeHelper.StartNotice(notices.GetNoticeById("officePractice"), () => {
                    OfficeAction(EndDay);
                });
            }
        }

        /// <summary>
        /// Raises mood by moodOfficeEntertain, counts a lazy day and continues like the other
        /// office actions.
        /// </summary>
        public void OfficeEntertain() {
            if (pressedAction) {
                return;
            }
            pressedAction = true;
            if (player.energy < -player.energyAction) {
                noticeHelper.StartNotice(notices.GetNoticeById("insufficientEnergy"));
            } else {
                disableMask.SetActive(true);
                player.mood += player.moodOfficeEntertain;
                player.daysLazy++;
                player.lastAction = (int)OfficePanelHelper.OfficeControl.Entertaiment;
                noticeHelper.StartNotice(notices.GetNoticeById("officeEntertain"), () => {
                    OfficeAction(EndDay);
                });
            }
        }

        /// <summary>
        /// Raises work relation by workRelationOfficeSocial, counts a lazy day and continues like
        /// the other office actions.
        /// </summary>
        public void OfficeSocial() {
            if (pressedAction) {
                return;
            }
            pressedAction = true;
            if (player.energy < -player.energyAction) {
                noticeHelper.StartNotice(notices.GetNoticeById("insufficientEnergy"));
            } else {
                disableMask.SetActive(true);
                player.daysLazy++;
                player.workRelation += player.workRelationOfficeSocial;
                player.lastAction = (int)OfficePanelHelper.OfficeControl.WorkRelation;
                noticeHelper.StartNotice(notices.GetNoticeById("officeSocial"), () => {
                    OfficeAction(EndDay);
                });
            }
        }

        /// <summary>
        /// Only one failed attempt to leave is allowed per day. The success chance adds (100 -
        /// fitness) to the assessment formula: performance 30 and fitness 70 give 5 + 15 + 30 = 50
        /// percent, and fitness 5 or lower passes every roll. On success, a day's salary becomes
        /// penalty and the player goes home during a location transition.
        /// </summary>
        public void OfficeLeave() {
            if (pressedAction) {
                return;
            }
            pressedAction = true;
            if (player.lastOfficeLeaveFailDay == player.day) {
                noticeHelper.StartNotice(notices.GetNoticeById("officeLeaveNoMore"));
            } else {
                int successRange = 5 + Math.Min(4, player.workPerformance / 20) * 15 + (100 - player.fitness);
                int randomPointer = UnityEngine.Random.Range(0, 100);
                print("Leaave Range: " + (5 + Math.Min(4, player.workPerformance / 20) * 15) + " Random pointer: " + randomPointer + " WorkPerformance: " + player.workPerformance);
                if (randomPointer < successRange) {
                    player.penalty += player.dailySalary;
                    player.daysLeave++;
                    player.workRelation += player.workRelationOfficeLeave;
                    player.workPerformance += player.workPerformanceOfficeLeave;
                    player.lastAction = (int)OfficePanelHelper.OfficeControl.Leave;
                    noticeHelper.StartNotice(notices.GetNoticeById("officeLeave1"), () => {
                        noticeHelper.StartNotice(1, () => {
                            StartCoroutine(OpenResetLocationEffect(() => {
                                GoHome();
                                noticeHelper.StartNotice(notices.GetNoticeById("officeLeave"));
                            }));
                        });
                    });
                } else {
                    player.lastOfficeLeaveFailDay = player.day;
                    noticeHelper.StartNotice(notices.GetNoticeById("officeLeaveFail"));
                }
            }
        }

        private void HomeAction() {
            Action();
        }

        /// <summary>
        /// Raises fitness first, so the health band uses the new value: fitness 45 gives (2 + 1) *
        /// 20 = 60 percent of the maximum health. The daily upkeep is then applied and the day ends
        /// at once, without the incident roll.
        /// </summary>
        public void HomeRest() {
            if (pressedAction) {
                return;
            }
            pressedAction = true;
            if (player.energy < -player.energyAction) {
                noticeHelper.StartNotice(notices.GetNoticeById("insufficientEnergy"));
            } else {
                player.fitness += player.fitnessHomeRest;
                player.health += player.healthMax * ((Math.Min(99, player.fitness) / 20 + 1) * 20)//base max1 20-40-60-80-100
                                / 100;
                HomeAction();
                EndDay();
            }
        }

        #endregion


        /// <summary>
        /// After the delay, true shows the mask and plays its tween in reverse in 0.01 seconds;
        /// false plays it forward over one second.
        /// </summary>
        public IEnumerator BlackMask(bool press, float second) {
            yield return new WaitForSeconds(second);
            if (press == true) {
                blackMask.gameObject.SetActive(true);
                blackMask.gameObject.GetComponent<UITweener>().duration = 0.01f;
                blackMask.gameObject.GetComponent<UITweener>().PlayReverse();
            } else {
                blackMask.gameObject.GetComponent<UITweener>().duration = 1;
                blackMask.gameObject.GetComponent<UITweener>().PlayForward();
            }
        }

        public void StartComingSoonNotice() {
            buttonSoundController.PlayBtnOK2();
            noticeHelper.StartNotice(notices.GetNoticeById("comingSoon"));
        }

        /// <summary>
        /// The setter never reads the assigned value: any assignment clears the flag.
        /// </summary>
        public bool PressedAction {
            get {
                return pressedAction;
            }
            set {
                if (pressedAction) {
                    pressedAction = false;
                }
            }
        }

        #region Set components on Start

        /// <summary>
        /// The popups list sets which children DeactivePopup resets and hides. Dictionary.Add
        /// throws on a duplicate key, so each entry in EffectList needs its own key. notices is
        /// built here as well, so Escape can find the quit notice before Init rebuilds the
        /// collections.
        /// </summary>
        private void Start() {
            popups.Add(popupStatus);
            popups.Add(popupBattleStatus);
            popups.Add(popupIncident);
            popups.Add(popupItem);
            popups.Add(popupPractice);
            popups.Add(popupTask);
            popups.Add(popupChallenge);
            popups.Add(popupContest);
            popups.Add(popupBook);
            popups.Add(popupEquipment);
            popups.Add(popupLearning);
            popups.Add(popupHomeHea);

            effectList = new Dictionary<string, EffectHelper>();
            foreach (EffectDictionary d in EffectList) {
                effectList.Add(d.key, d.value);
            }

            if (PlayerPrefs.HasKey("musicVol")) {
                gameObject.GetComponent<AudioSource>().volume = PlayerPrefs.GetFloat("musicVol");
                mainController.objMenuPanel.GetComponent<AudioSource>().volume = PlayerPrefs.GetFloat("musicVol");
            }
            if (PlayerPrefs.HasKey("soundVol")) {
                battleController.battleSoundController.OnBattleSoundValueChanged(PlayerPrefs.GetFloat("soundVol"));
                buttonSoundController.playSource.volume = PlayerPrefs.GetFloat("soundVol");
            }
            notices = new NoticeCollection();
        }

        /// <summary>
        /// Initializes every label and slider helper, then refreshes the icons without end-of-day
        /// notices.
        /// </summary>
        public void InitUIComponents() {
            foreach (LabelHelper h in labels) {
                h.Init();
            }
            foreach (SliderHelper h in sliders) {
                h.Init();
            }
            StartCoroutine(UpdateIcons());
        }

        #endregion

        #region Switch page

        /// <summary>
        /// Builds the date label from year, month, day of month and the weekday character.
        /// </summary>
        public void SetDayLabel() {
            lblDay.text = "第 " + player.year + " 年 " + player.month + " 月 " + player.dayOfMonth + " 日 (" + GetDayOfWeek() + ")";
        }

        /// <summary>
        /// Maps dayOfWeek 0 to 6 to a weekday character with 0 as Sunday, and gives an empty string
        /// for any other value.
        /// </summary>
        public string GetDayOfWeek() {
            switch (player.dayOfWeek) {
                case 0: return "日";
                case 1: return "一";
                case 2: return "二";
                case 3: return "三";
                case 4: return "四";
                case 5: return "五";
                case 6: return "六";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Records the active location, checking home, office, field and battle in that order, and
        /// then hides all four. In battle mode it shows the mana bar and round label and hides the
        /// item button; otherwise the reverse.
        /// </summary>
        public void ResetLocation(bool isBattle = false) {
            if (objHome.activeSelf) {
                lastLocation = objHome;
            } else if (objOffice.activeSelf) {
                lastLocation = objOffice;
            } else if (objField.activeSelf) {
                lastLocation = objField;
            } else if (objBattle.activeSelf) {
                lastLocation = objBattle;
            } else {
                lastLocation = null;
            }

            SwitchBar(isBattle);
            objHome.SetActive(false);
            objOffice.SetActive(false);
            objField.SetActive(false);
            objBattle.SetActive(false);

            message.SetActive(false);

            lblDay.gameObject.SetActive(!isBattle);
            lblRound.gameObject.SetActive(isBattle);
            objItemButton.SetActive(!isBattle);
        }

        public void SwitchBar(bool isManaBar = false) {
            objEnergyBar.SetActive(!isManaBar);
            objManaBar.SetActive(isManaBar);
        }

        /// <summary>
        /// Uses the first equipment marked ignoreCapacity and shows the upgraded banner once the
        /// player's level for it reaches its maxLevel. First throws if no equipment has that mark.
        /// </summary>
        public void SwitchHomeBanner() {
            Equipment airConditionerTemplate = equipments.collection.First(e => e.ignoreCapacity);
            objHomeBannerUpgraded.SetActive(player.Get("equipments." + airConditionerTemplate.id + ".level") >= airConditionerTemplate.maxLevel);
        }

        /// <summary>
        /// The office slide-in plays only when arriving from another location; when nothing was
        /// active before, the office appears without it.
        /// </summary>
        public void GoOffice() {
            ResetLocation();
            location = Locations.Office;
            instructionSprite.GetComponent<UISprite>().spriteName = "teaching01";

            lblLocation.text = "公司";
            objWorkStatus.SetActive(true);
            objPersonalStatus.SetActive(true);
            lblTitle.text = positions.GetByLevel(player.workPosition).name;
            objOffice.SetActive(true);
            if (lastLocation != null && lastLocation != objOffice) {
                officeAction.ResetToBeginning();
                officeAction.PlayForward();
            }
            PlayBgSound();
        }

        /// <summary>
        /// Mirrors GoOffice, with the banner check and the player's own title in place of the
        /// position name.
        /// </summary>
        public void GoHome() {
            ResetLocation();
            location = Locations.Home;
            SwitchHomeBanner();
            instructionSprite.GetComponent<UISprite>().spriteName = "teaching02";
            lblLocation.text = "家中";
            lblTitle.text = player.title;
            objWorkStatus.SetActive(true);
            objPersonalStatus.SetActive(true);
            objHome.SetActive(true);
            if (lastLocation != null && lastLocation != objHome) {
                homeAction.ResetToBeginning();
                homeAction.PlayForward();
            }
            PlayBgSound();
        }

        /// <summary>
        /// The switch runs inside the cover-and-reveal transition. FieldHelper.Init is called
        /// before the field is activated, and the transition clears pressedAction when it ends.
        /// </summary>
        public void GoField() {
            if (pressedAction) {
                return;
            }
            pressedAction = true;
            Action cb = () => {
                ResetLocation();
                location = Locations.Field;
                instructionSprite.GetComponent<UISprite>().spriteName = "teaching03";
                lblLocation.text = "香江";
                lblTitle.text = "東方之珠";
                objField.GetComponent<FieldHelper>().Init();
                objField.SetActive(true);
                PlayBgSound();
            };
            StartCoroutine(OpenResetLocationEffect(cb));
        }

        /// <summary>
        /// If the id is not found, npc 11010 is used. The reset happens while the screen is
        /// covered, and the battle is shown and its controller initialized only after the reveal,
        /// with the mana bar starting at 0.2.
        /// </summary>
        public void GoBattle(string npcId = "npc") {
            ClosePopup();
            instructionSprite.GetComponent<UISprite>().spriteName = "teaching04";
            Player opponent = npcs.GetNpcById(npcId);
            if (opponent == null) {
                opponent = npcs.GetNpcById("11010");
            }
            objManaBar.GetComponent<UIProgressBar>().value = .2f;
            Action onProcessing = () => {
                ResetLocation(true);
            };
            Action onFinish = () => {
                objBattle.SetActive(true);
                PlayBgSound();
                topBar.SetActive(false);
                battleController.Init(opponent);
            };
            StartCoroutine(OpenResetLocationEffect(onProcessing, onFinish));
        }

        /// <summary>
        /// In battle, it shows the player's battle status instead. While a popup is open, the
        /// request waits in closePopupCallBack. ClosePopup clears pressedAction at once, so the
        /// guard lets the waiting call through when DeactivePopup runs it.
        /// </summary>
        public void OpenStatus() {
            if (pressedAction) {
                return;
            }
            pressedAction = true;
            if (objBattle.activeSelf) {
                OpenBattleStatus(player);
            } else if (popup.activeSelf) {
                closePopupCallBack = OpenStatus;
            } else {
                openPopupCallBack = () => {
                    popupStatus.GetComponent<PopupStatusHelper>().Init();
                    popupStatus.GetComponent<TweenAlpha>().PlayForward();
                };
                OpenPopup();
            }
        }

        /// <summary>
        /// Not guarded by pressedAction. Like the other openers, it waits for an open popup to
        /// close before showing the given player's status.
        /// </summary>
        public void OpenBattleStatus(Player player) {
            if (popup.activeSelf) {
                closePopupCallBack = () => { OpenBattleStatus(player); };
            } else {
                openPopupCallBack = () => {
                    popupBattleStatus.GetComponent<PopupBattleStatusHelper>().Init(player);
                    popupBattleStatus.GetComponent<TweenAlpha>().PlayForward();
                };
                OpenPopup();
            }
        }

        /// <summary>
        /// A panel alpha of 0 means the instruction is hidden, so the same button opens and closes
        /// it.
        /// </summary>
        public void OpenInstruction() {
            if (instructionPanel.alpha == 0) {
                buttonSoundController.PlayBtnOK3();
                StartCoroutine(OpeningInstruction());
            } else {
                buttonSoundController.PlayBtnBack();
                StartCoroutine(ClosingInstruction());
            }
        }

        private IEnumerator OpeningInstruction() {
            UITweener tween = instructionSprite.GetComponent<TweenAlpha>();
            instructionPanel.alpha = 1;
            tween.PlayForward();
            yield break;
        }

        private IEnumerator ClosingInstruction() {
            UITweener tween = instructionSprite.GetComponent<TweenAlpha>();
            tween.PlayReverse();
            yield return new WaitForSeconds(tween.duration + tween.delay);
            instructionPanel.alpha = 0;
        }

        /// <summary>
        /// Pools whose name starts with "hk" use the field background and all others the office
        /// one. OpenPopup(false) hides the default background, and the special background also
        /// keeps Escape from closing the popup.
        /// </summary>
        public void OpenIncident(Incident incident, Action callback) {
            if (popup.activeSelf) {
                closePopupCallBack = () => { OpenIncident(incident, callback); };
            } else {
                openPopupCallBack = () => {
                    popupIncident.GetComponent<PopupIncidentHelper>().Init(incident, callback);
                    popupIncident.GetComponent<TweenAlpha>().PlayForward();
                };
                if (incident.Get<string>("pool").StartsWith("hk")) {
                    popupBgField.SetActive(true);
                } else {
                    popupBgOffice.SetActive(true);
                }
                OpenPopup(false);
            }
        }

        /// <summary>
        /// Shows popupIncident again without calling Init, so it keeps whatever content its helper
        /// last set.
        /// </summary>
        public void OpenIncidentResult(Incident incident) {
            if (popup.activeSelf) {
                closePopupCallBack = () => { OpenIncidentResult(incident); };
            } else {
                openPopupCallBack = () => {
                    popupIncident.SetActive(true);
                    popupIncident.GetComponent<TweenAlpha>().PlayForward();
                };
                if (incident.Get<string>("pool").StartsWith("hk")) {
                    popupBgField.SetActive(true);
                } else {
                    popupBgOffice.SetActive(true);
                }
                OpenPopup(false);
            }
        }

        /// <summary>
        /// Each guarded opener follows this pattern: wait for any open popup to close, then queue
        /// its helper's Init and fade-in to run once the container has opened.
        /// </summary>
        public void OpenItem() {
            if (pressedAction) {
                return;
            }
            pressedAction = true;
            if (popup.activeSelf) {
                closePopupCallBack = OpenItem;
            } else {
                openPopupCallBack = () => {
                    popupItem.GetComponent<PopupItemHelper>().Init();
                    popupItem.GetComponent<TweenAlpha>().PlayForward();
                };
                OpenPopup();
            }
        }

        /// <summary>
        /// Unlike the other openers, this one only activates the practice popup and fades it in,
        /// without initializing a helper.
        /// </summary>
        public void OpenPractice() {
            if (pressedAction) {
                return;
            }
            pressedAction = true;
            if (popup.activeSelf) {
                closePopupCallBack = OpenPractice;
            } else {
                openPopupCallBack = () => {
                    popupPractice.SetActive(true);
                    popupPractice.GetComponent<TweenAlpha>().PlayForward();
                };
                OpenPopup();
            }
        }

        public void OpenTask() {
            if (pressedAction) {
                return;
            }
            pressedAction = true;
            if (popup.activeSelf) {
                closePopupCallBack = OpenTask;
            } else {
                openPopupCallBack = () => {
                    popupTask.GetComponent<PopupTaskHelper>().Init();
                    popupTask.GetComponent<TweenAlpha>().PlayForward();
                };
                OpenPopup();
            }
        }

        public void OpenChallenge() {
            if (pressedAction) {
                return;
            }
            pressedAction = true;
            if (popup.activeSelf) {
                closePopupCallBack = OpenChallenge;
            } else {
                openPopupCallBack = () => {
                    popupChallenge.GetComponent<PopupChallengeHelper>().Init();
                    popupChallenge.GetComponent<TweenAlpha>().PlayForward();
                };
                OpenPopup();
            }
        }

        public void OpenContest() {
            if (pressedAction) {
                return;
            }
            pressedAction = true;
            if (popup.activeSelf) {
                closePopupCallBack = OpenContest;
            } else {
                openPopupCallBack = () => {
                    popupContest.GetComponent<PopupContestHelper>().Init();
                    popupContest.GetComponent<TweenAlpha>().PlayForward();
                };
                OpenPopup();
            }
        }

        public void OpenBook() {
            if (pressedAction) {
                return;
            }
            pressedAction = true;
            if (popup.activeSelf) {
                closePopupCallBack = OpenBook;
            } else {
                openPopupCallBack = () => {
                    popupBook.GetComponent<PopupBookHelper>().Init();
                    popupBook.GetComponent<TweenAlpha>().PlayForward();
                };
                OpenPopup();
            }
        }

        public void OpenEquipment() {
            if (pressedAction) {
                return;
            }
            pressedAction = true;
            if (popup.activeSelf) {
                closePopupCallBack = OpenEquipment;
            } else {
                openPopupCallBack = () => {
                    popupEquipment.GetComponent<PopupEquipmentHelper>().Init();
                    popupEquipment.GetComponent<TweenAlpha>().PlayForward();
                };
                OpenPopup();
            }
        }

        public void OpenLearning() {
            if (pressedAction) {
                return;
            }
            pressedAction = true;
            if (popup.activeSelf) {
                closePopupCallBack = OpenLearning;
            } else {
                openPopupCallBack = () => {
                    popupLearning.GetComponent<PopupLearningHelper>().Init();
                    popupLearning.GetComponent<TweenAlpha>().PlayForward();
                };
                OpenPopup();
            }
        }

        /// <summary>
        /// Init comes before OnSelectedIncident. The action passed on is what continues the day
        /// once the incident is done.
        /// </summary>
        public void OpenTriggerIncident(Incident selectedIncident, Action action) {
            incidentTrigger.GetComponent<PopupTriggerIncidentHelper>().Init();
            incidentTrigger.GetComponent<PopupTriggerIncidentHelper>().OnSelectedIncident(selectedIncident, action);
        }

        /// <summary>
        /// The home popup is driven by PopupEntertainmentHelper.
        /// </summary>
        public void OpenHomeHea() {
            if (pressedAction) {
                return;
            }
            pressedAction = true;
            if (popup.activeSelf) {
                closePopupCallBack = OpenHomeHea;
            } else {
                openPopupCallBack = () => {
                    popupHomeHea.GetComponent<PopupEntertainmentHelper>().Init();
                    popupHomeHea.GetComponent<TweenAlpha>().PlayForward();
                };
                OpenPopup();
            }
        }

        /// <summary>
        /// Does nothing while the container is already open. The open callback must be set before
        /// this call, because ActivePopup runs it once after the longest container tween and then
        /// clears pressedAction.
        /// </summary>
        private void OpenPopup(bool defaultBackground = true) {
            if (!popup.activeSelf) {
                popupBg.SetActive(defaultBackground);
                float duration = 0;
                popup.SetActive(true);
                foreach (UITweener tweener in popup.GetComponents<UITweener>()) {
                    tweener.PlayForward();
                    duration = Math.Max(tweener.duration, duration);
                }
                buttonSoundController.PlayBtnOK3();
                StartCoroutine(ActivePopup(duration));
            }
        }

        private IEnumerator ActivePopup(float seconds) {
            yield return new WaitForSeconds(seconds);
            if (openPopupCallBack != null) {
                openPopupCallBack();
                openPopupCallBack = null;
            }
            if (pressedAction) {
                pressedAction = false;
            }
        }

        /// <summary>
        /// pressedAction is cleared at once even when no popup is open, which is why EndDay can
        /// call this freely.
        /// </summary>
        public void ClosePopup() {
            if (popup.activeSelf) {
                float duration = 0;
                foreach (UITweener tweener in popup.GetComponents<UITweener>()) {
                    tweener.PlayReverse();
                    duration = Math.Max(tweener.duration, duration);
                }
                buttonSoundController.PlayBtnBack();
                StartCoroutine(DeactivePopup(duration));
            }
            if (pressedAction) {
                pressedAction = false;
            }
        }

        /// <summary>
        /// Every child popup has its fade reset and is hidden, along with all three backgrounds,
        /// before the queued close callback runs. That callback therefore finds the container
        /// inactive and takes the open path.
        /// </summary>
        private IEnumerator DeactivePopup(float seconds) {
            yield return new WaitForSeconds(seconds);
            foreach (GameObject g in popups) {
                TweenAlpha tweenAlpha = g.GetComponent<TweenAlpha>();
                if (tweenAlpha != null) {
                    tweenAlpha.ResetToBeginning();
                }
                g.SetActive(false);
            }
            popupBg.SetActive(false);
            popupBgField.SetActive(false);
            popupBgOffice.SetActive(false);
            popup.SetActive(false);
            if (closePopupCallBack != null) {
                closePopupCallBack();
                closePopupCallBack = null;
            }
            if (pressedAction) {
                pressedAction = false;
            }
        }

        #endregion

        #region Status Icons

        private Notice GetIconNotice(string propertyKey) {
            int index = GetIconRangeIndex(propertyKey);
            return notices.GetNoticeById(propertyKey + index);
        }

        /// <summary>
        /// Gives a band from 1 to 5 as value / 20 + 1, capped at 5: mood 47 gives 3 and 100 gives
        /// 5. Work experience is read from its percent property.
        /// </summary>
        public int GetIconRangeIndex(string propertyKey) {
            return Math.Min(5, (int)player[propertyKey == "workExperience" ? propertyKey + "Percent" : propertyKey] / 20 + 1);
        }

        public void DisplayWorkPerformance() {
            DisableIconsClick();
            noticeHelper.StartNotice(GetIconNotice("workPerformance"), EnableIconsClick);
        }

        /// <summary>
        /// Adds the current experience and the requirement of the current position to the band's
        /// notice.
        /// </summary>
        public void DisplayWorkExperience() {
            DisableIconsClick();
            noticeHelper.StartNotice(GetIconNotice("workExperience"), EnableIconsClick, player.workExperience.ToString() + "/" + positions.GetByLevel(player.workPosition).workExperience, 0);
        }

        public void DisplayWorkRelation() {
            DisableIconsClick();
            noticeHelper.StartNotice(GetIconNotice("workRelation"), EnableIconsClick);
        }

        public void DisplayMood() {
            DisableIconsClick();
            noticeHelper.StartNotice(GetIconNotice("mood"), EnableIconsClick);
        }

        public void DisplayFitness() {
            DisableIconsClick();
            noticeHelper.StartNotice(GetIconNotice("fitness"), EnableIconsClick);
        }

        public void DisplayExistence() {
            DisableIconsClick();
            noticeHelper.StartNotice(GetIconNotice("workExistence"), EnableIconsClick);
        }

        /// <summary>
        /// The bar collider stays off until the notice closes, so repeated taps cannot stack
        /// notices showing health and energy against their maxima.
        /// </summary>
        public void DisplayBarValues() {
            objBars.GetComponent<BoxCollider>().enabled = false;
            Action enableBarsClick = () => { objBars.GetComponent<BoxCollider>().enabled = true; };
            string barValues = "血氣 (" + player.health + "/" + player.healthMax + ")"
                    + "  " + "精神 (" + player.energy + "/" + player.energyMax + ")";
            noticeHelper.StartNotice(notices.GetNoticeById("default"), enableBarsClick, barValues, 0);
        }

        /// <summary>
        /// Turns off the colliders of every icon in effectList so that taps cannot stack notices;
        /// EnableIconsClick turns them back on when the notice closes.
        /// </summary>
        public void DisableIconsClick() {
            foreach (KeyValuePair<string, EffectHelper> kvp in effectList) {
                kvp.Value.gameObject.GetComponent<BoxCollider>().enabled = false;
            }
        }

        public void EnableIconsClick() {
            foreach (KeyValuePair<string, EffectHelper> kvp in effectList) {
                kvp.Value.gameObject.GetComponent<BoxCollider>().enabled = true;
            }
        }

        #endregion

        #region Bars

        /// <summary>
        /// Sets the change marker on the bar and refreshes its slider; PlayBarEffect then animates
        /// the health and energy bars together.
        /// </summary>
        public void UpdateHealthBar(int netValue) {
            healthbar.SetPointer(netValue);
            healthbar.slider.Refresh();
        }

        public void UpdateEnergyBar(int netValue) {
            energybar.SetPointer(netValue);
            energybar.slider.Refresh();
        }

        public void UpdateManaBar(int netValue) {
            objManaBar.GetComponent<SliderHelper>().Refresh();
        }

        public void PlayBarEffect() {
            healthbar.Play();
            energybar.Play();
        }

        #endregion

        #region Notice

        /// <summary>
        /// Shows the chosen ending with the finale hidden and fades in the mask and sprite, keeping
        /// clicks off for ten seconds.
        /// </summary>
        private IEnumerator PlayEnding() {
            endingSprite.SetActive(true);
            endingFinaleSprite.SetActive(false);
            endingSprite.GetComponent<BoxCollider>().enabled = false;
            endingSprite.GetComponentInChildren<UILabel>().enabled = false;
            endingPanel.alpha = 1;
            endingMask.GetComponent<TweenAlpha>().ResetToBeginning();
            endingMask.GetComponent<TweenAlpha>().PlayForward();
            endingSprite.GetComponent<TweenAlpha>().ResetToBeginning();
            endingSprite.GetComponent<TweenAlpha>().PlayForward();
            yield return new WaitForSeconds(10);
            endingSprite.GetComponent<BoxCollider>().enabled = true;
            endingSprite.GetComponentInChildren<UILabel>().enabled = true;
        }

        /// <summary>
        /// CancelInvoke with no arguments stops every Invoke on this behaviour, including the
        /// second tick and the music alternation.
        /// </summary>
        public void ShowFinale() {
            endingSprite.SetActive(false);
            endingFinaleSprite.SetActive(true);
            gameObject.GetComponent<AudioSource>().Stop();
            CancelInvoke();
        }

        /// <summary>
        /// Writes the player to the first free archive index, so with _00 and _01 present it writes
        /// _02. It then deletes the live slot and the stored energy and server time, and uploads
        /// the player before returning to the main menu.
        /// </summary>
        public void ExitToMainMenu() {
            endingPanel.alpha = 0;
            disableMask.SetActive(false);
            int saveIndex = 0;
            for (; PlayerPrefs.HasKey("save_" + SystemInfo.deviceUniqueIdentifier + "_" + saveIndex.ToString("00")); saveIndex++) { }
            PlayerPrefs.SetString("save_" + SystemInfo.deviceUniqueIdentifier + "_" + saveIndex.ToString("00"), player.jsonNode.ToString());
            PlayerPrefs.DeleteKey("save_" + SystemInfo.deviceUniqueIdentifier);
            PlayerPrefs.DeleteKey("energy");
            PlayerPrefs.DeleteKey("server_time");
            PlayerPrefs.Save();
            // An archive whose upload failed clears the uploaded flag, so the next Init uploads it.
            StartCoroutine(mainController.Upload(player.jsonNode.ToString(), () => {
                if (!mainController.uploadSuccess) {
                    PlayerPrefs.DeleteKey("EndingSaveUploaded");
                }
                player = null;
                mainController.Start();
            }));
        }

        /// <summary>
        /// The short wait lets the changed stats settle before the icons are read. The band is
        /// computed as in GetIconRangeIndex. At the end of a day each icon gets its band's notice,
        /// and when SetIconSprite returns true the loop waits for the icon effect or the notice
        /// before the next one. EndingAction runs only in end-of-day mode.
        /// </summary>
        private IEnumerator UpdateIcons(bool isEndDay = false) {
            yield return new WaitForSeconds(0.1f);
            foreach (KeyValuePair<string, EffectHelper> kvp in effectList) {
                int index = Math.Min(5, (int)player[kvp.Key == "workExperience" ? kvp.Key + "Percent" : kvp.Key] / 20 + 1);
                Notice notice = isEndDay? notices.GetNoticeById(kvp.Key + index) : null;
                if (kvp.Value.SetIconSprite(index, notice)) {
                    yield return new WaitForSeconds(notice == null ? kvp.Value.iconEffects.duration : noticeHelper.waitseconds);
                }
            }
            if (isEndDay) {
                EndingAction();
            }
        }

        /// <summary>
        /// On days 2 to 30 the masks stay up until the guide notice closes; day 7 uses
        /// playingGuide07. On other days they are removed at once. The callback runs right after
        /// the notice starts, not after it closes.
        /// </summary>
        private IEnumerator OpenStartDayEffect(Action callback = null) {
            float waitseconds = 0f;
            foreach (UITweener t in nextDayEffects) {
                t.PlayForward();
                waitseconds = Math.Max(t.duration, waitseconds);
            }
            yield return new WaitForSeconds(waitseconds);
            Action cb = () => { disableMask.SetActive(false); endDayMask.SetActive(false); };
            if (player.day > 1 && player.day < 31) {
                noticeHelper.StartNotice(notices.GetNoticeById("playingGuide" + player.day.ToString("00")), cb);
            } else {
                cb();
            }
            if (callback != null) {
                callback();
            }
        }

        /// <summary>
        /// Reverses the day tweens and calls the callback after the longest of them.
        /// </summary>
        private IEnumerator OpenEndDayEffect(Action callback = null) {
            float waitseconds = 0f;
            foreach (UITweener t in nextDayEffects) {
                t.PlayReverse();
                waitseconds = Math.Max(waitseconds, t.duration);
            }
            yield return new WaitForSeconds(waitseconds);
            if (callback != null) {
                callback();
            }
        }

        /// <summary>
        /// Advances the day counter before StartDay, which reads the new day for its label,
        /// location and ad check.
        /// </summary>
        private IEnumerator DelayedEndDay(float seconds) {
            yield return new WaitForSeconds(seconds);
            player.day++;
            StartDay();
        }

        /// <summary>
        /// Covers the screen, runs onProcessing while it is hidden, then reveals it and runs
        /// onFinish. If onProcessing started a notice, as OfficeLeave's GoHome step does, the input
        /// mask stays up for that notice.
        /// </summary>
        private IEnumerator OpenResetLocationEffect(Action onProcessing = null, Action onFinish = null) {
            disableMask.SetActive(true);
            float waitseconds = 0f;
            foreach (UITweener t in resetLocationEffects) {
                t.PlayReverse();
                waitseconds = Math.Max(t.duration, waitseconds);
            }
            yield return new WaitForSeconds(waitseconds);
            if (onProcessing != null) {
                onProcessing();
            }
            foreach (UITweener t in resetLocationEffects) {
                t.PlayForward();
                waitseconds = Math.Max(waitseconds, t.duration);
            }
            yield return new WaitForSeconds(waitseconds);
            if (!noticeHelper.isPlaying) {
                disableMask.SetActive(false);
            }
            if (onFinish != null) {
                onFinish();
            }
            if (pressedAction) {
                pressedAction = false;
            }
        }

        /// <summary>
        /// Home and office share the alternating normal tracks, so moving between them keeps the
        /// music playing. The field plays one clip. The battle alternates its own tracks.
        /// </summary>
        void PlayBgSound()
        {
            if (objHome.activeSelf || objOffice.activeSelf)
            {
                if ((lastBg != null && (objHome.activeSelf || objOffice.activeSelf) && (lastBg == objHome || lastBg == objOffice)))
                    return;
                if (objHome.activeSelf)
                    lastBg = objHome;
                if (objOffice.activeSelf)
                    lastBg = objOffice;
                gameObject.GetComponent<AudioSource>().Stop();
                CancelInvokeBgSound();
                PlayNormalBgSound1();

            }
            else if (objField.activeSelf)
            {
                lastBg = objField;
                gameObject.GetComponent<AudioSource>().Stop();
                CancelInvokeBgSound();
                gameObject.GetComponent<AudioSource>().clip = fieldBg;
                gameObject.GetComponent<AudioSource>().Play();

            }

            else if (objBattle.activeSelf)
            {
                lastBg = objBattle;
                gameObject.GetComponent<AudioSource>().Stop();
                CancelInvokeBgSound();
                PlayBattleBgSound1();                
            }

        }
        /// <summary>
        /// Pending alternations are cancelled before a new track starts, so two loops never
        /// schedule each other at the same time.
        /// </summary>
        void CancelInvokeBgSound()
        {
            CancelInvoke("PlayNormalBgSound1");
            CancelInvoke("PlayNormalBgSound2");
            CancelInvoke("PlayBattleBgSound1");
            CancelInvoke("PlayBattleBgSound2");
        }
        /// <summary>
        /// The two normal tracks alternate: each one schedules the other to start after its own
        /// clip length.
        /// </summary>
        void PlayNormalBgSound1()
        {
            gameObject.GetComponent<AudioSource>().clip = normalBg1;
            gameObject.GetComponent<AudioSource>().Play();
            Invoke("PlayNormalBgSound2", normalBg1.length);
        }
        void PlayNormalBgSound2()
        {
            gameObject.GetComponent<AudioSource>().clip = normalBg2;
            gameObject.GetComponent<AudioSource>().Play();
            Invoke("PlayNormalBgSound1", normalBg2.length);
        }
        /// <summary>
        /// The battle tracks alternate the same way but stop scheduling once the battle has ended.
        /// </summary>
        void PlayBattleBgSound1()
        {
            if (!battleController.isBattleEnd)
            {
                gameObject.GetComponent<AudioSource>().clip = battleBg1;
                gameObject.GetComponent<AudioSource>().Play();
                Invoke("PlayBattleBgSound2", battleBg1.length);
            }
        }
        void PlayBattleBgSound2()
        {
            if (!battleController.isBattleEnd)
            {
                gameObject.GetComponent<AudioSource>().clip = battleBg2;
                gameObject.GetComponent<AudioSource>().Play();
                Invoke("PlayBattleBgSound1", battleBg2.length);
            }
        }

        /// <summary>
        /// A key and icon pair that the inspector can serialize; Start copies these pairs into
        /// effectList.
        /// </summary>
        [Serializable]
        public class EffectDictionary {
            public string key;
            public EffectHelper value;
        }

        #endregion
    }
}
