/*
 * Holds the saved state of a player or an NPC as a JSON-backed model, with typed properties that
 * read and write named keys. Most setters clamp the value first; when a gameController is
 * attached, stat setters also raise a notice with the signed change or a fixed word, and the
 * health, mana and energy setters refresh their bars with the change. Derived values are worked
 * out on every read from stored stats and the GameController catalogs: the calendar from day, the
 * health and mana maxima, and attack, defense, shield, dodge, hitrate and tackle. Owned styles,
 * spells and items are rebuilt on each read by joining the saved entries with their catalogs. The
 * current strike, selected styles and selected spell are cached in fields filled by the Reset
 * methods, which the Set methods rely on. Energy is also kept in PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using SimpleJSON;
using UnityEngine.Advertisements;
using WorkingHero.Controller;

namespace WorkingHero.Data
{
    /// <summary>
    /// Every persisted field is a key in the node, read with Get and written with Set.
    /// Auto-properties such as round, attackExtra, strike and selectedStyles live only in this
    /// object and are never written to the node. Values written through the clamping setters stay
    /// inside the ranges noted below.
    /// </summary>
    public class Player : Model
    {
        // constant
        public const int maxDay = 1800;
        /// <summary>
        /// Upper bound for cash and the money fields. Cash has no lower bound here, so it can go
        /// negative, while salary, penalty, rent and the other expenses are floored at 0.
        /// </summary>
        public const int maxCash = 999999999;
        /// <summary>
        /// Cap for the five basic stats, strength, body, speed, mind and luck, which stay in 0..40.
        /// </summary>
        public const int maxBasic = 40;
        /// <summary>
        /// Cap for the health and mana bases and maxima, attackCurrent, attackBase, tackleBase,
        /// energyMax, healthRecoverExtra and workExperience.
        /// </summary>
        public const int maxBattleData = 9999;
        public const int maxExperience = 99999;
        /// <summary>
        /// Serves both as the 0..100 cap for mood, fitness and the work stats and as the divisor
        /// that turns a product into a percentage, as in attack and workExperiencePercent.
        /// </summary>
        public const int maxMood = 100;

        // ref outside
        public GameController gameController;
        public List<int> cellPattern;
        public UISprite[] styleSlots;

        // constructors
        public Player() : base("Data/player.json") {
            this.Init();
        }
        /// <summary>
        /// Same as the default constructor, but the caller gives the data path.
        /// </summary>
        public Player(string path) : base(path) {
            this.Init();
        }
        /// <summary>
        /// Wraps a node that is already parsed and, unlike the other two constructors, does not
        /// call Init.
        /// </summary>
        public Player(JSONNode node) : base(node) {
        }

        // properties
        #region Properties, getters and setters

        // record
        public int day {
            get { return this.Get("day"); }
            // Days are clamped to 1..1800, which is five 360-day years on the calendar below.
            set { Debug.Log(this.jsonNode); this.Set("day", Math.Max(1, Math.Min(value, Player.maxDay))); }
        }
        /// <summary>
        /// The calendar uses 30-day months and 360-day years. dayOfWeek runs 0..6 with an offset of
        /// 3, so day 1 gives 3 and day 5 gives 0.
        /// </summary>
        public int dayOfWeek { get { return (day - 1 + 3) % 7; } }
        public int dayOfMonth { get { return (day - 1) % 30 + 1; } }
        public int dayOfYear { get { return (day - 1) % 360 + 1; } }
        /// <summary>
        /// The offset of 2 starts a new week where dayOfWeek becomes 1. Days 1 to 5 are week 1, and
        /// day 6 gives (5+2)/7+1 = 2.
        /// </summary>
        public int week { get { return (day - 1 + 2) / 7 + 1; } }
        /// <summary>
        /// Months start counting at 9. Day 1 gives (0+8)%12+1 = 9, and day 121 gives (4+8)%12+1 =
        /// 1.
        /// </summary>
        public int month { get { return (((day - 1) / 30 + 8) % 12 + 1); } }
        /// <summary>
        /// Adding 240 days, which is 8 months, makes the year roll over together with the month.
        /// Day 120 is still year 1, and day 121 gives 360/360+1 = 2, the same day the month returns
        /// to 1.
        /// </summary>
        public int year { get { return (day - 1 + 8 * 30) / 360 + 1; } }

        /// <summary>
        /// The eight day counters from here to weekHomeEntertainment share the 0..1800 clamp of
        /// maxDay.
        /// </summary>
        public int daysHome { // during 24h
            get { return this.Get("daysHome"); }
            set { this.Set("daysHome", Math.Max(0, Math.Min(value, Player.maxDay))); }
        }
        public int daysWork {  // during 24h
            get { return this.Get("daysWork"); }
            set { this.Set("daysWork", Math.Max(0, Math.Min(value, Player.maxDay))); }
        }
        public int daysLeave {  // during 24h
            get { return this.Get("daysLeave"); }
            set { this.Set("daysLeave", Math.Max(0, Math.Min(value, Player.maxDay))); }
        }
        public int daysLazy { // simple action
            get { return this.Get("daysLazy"); }
            set { this.Set("daysLazy", Math.Max(0, Math.Min(value, Player.maxDay))); }
        }
        public int daysForceHome { // enforced
            get { return this.Get("daysForceHome"); }
            set { this.Set("daysForceHome", Math.Max(0, Math.Min(value, Player.maxDay))); }
        }
        public int daysForceWork { // enforced
            get { return this.Get("daysForceWork"); }
            set { this.Set("daysForceWork", Math.Max(0, Math.Min(value, Player.maxDay))); }
        }
        public int daysNoCash {
            get { return this.Get("daysNoCash"); }
            set { this.Set("daysNoCash", Math.Max(0, Math.Min(value, Player.maxDay))); }
        }
        public int weekHomeEntertainment { // during 24h
            get { return this.Get("weekHomeEntertainment"); }
            set { this.Set("weekHomeEntertainment", Math.Max(0, Math.Min(value, Player.maxDay))); }
        }

        public int lastAction {
            get { return this.Get("lastAction"); }
            // The stored action code is clamped to 0..99.
            set { this.Set("lastAction", Math.Max(0, Math.Min(value, 99))); }
        }
        public string lastIncidentId {
            get { return this.Get<string>("lastIncidentId"); }
            set { this.Set("lastIncidentId", value); }
        }
        public string lastStoryId {
            get { return this.Get<string>("lastStoryId"); }
            set { this.Set("lastStoryId", value); }
        }
        public int lastOfficeLeaveFailDay {
            get { return this.Get("lastOfficeLeaveFailDay"); }
            // Stored as given, with no clamp.
            set { this.Set("lastOfficeLeaveFailDay", value); }
        }

        // status
        public int cash {
            get { return this.Get("cash"); }
            set {
                // Only the upper bound applies; a negative result is stored as it is.
                int cash = Math.Min(value, Player.maxCash);
                // The change is measured against the stored value before Set. Writing 150 over 100
                // shows "+50"; the format string gives "+50", "-20" or "0".
                int diff = cash - this.cash;
                int state = diff >= 0 ? 1 : -1;
                // The notice is raised only when a controller is attached and the value really
                // changed. A Player without a controller just stores the value.
                if(gameController != null && diff != 0) {
                    gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("cash"), 1, diff.ToString("+#;-#;0"), state);
                }
                this.Set("cash", cash);
            }
        }
        public int salary { // work income
            get { return this.Get("salary"); }
            set { this.Set("salary", Math.Max(0, Math.Min(value, Player.maxCash))); }
        }
        public int penalty { // fine from unleave
            get { return this.Get("penalty"); }
            set { this.Set("penalty", Math.Max(0, Math.Min(value, Player.maxCash))); }
        }
        public int rent { // expense
            get { return this.Get("rent"); }
            set { this.Set("rent", Math.Max(0, Math.Min(value, Player.maxCash))); }
        }
        public int transportation { // expense
            get { return this.Get("transportation"); }
            set { this.Set("transportation", Math.Max(0, Math.Min(value, Player.maxCash))); }
        }
        public int household { // expense
            get { return this.Get("household"); }
            set { this.Set("household", Math.Max(0, Math.Min(value, Player.maxCash))); }
        }
        public int utility { // expense
            get { return this.Get("utility"); }
            set { this.Set("utility", Math.Max(0, Math.Min(value, Player.maxCash))); }
        }
        /// <summary>
        /// Looks up the position catalog by the current workPosition level on every read.
        /// </summary>
        public int dailySalary { get { return GameController.positions.GetByLevel(this.workPosition).dailySalary; } }

        /// <summary>
        /// The cost and reward fields from here to healthMinPercentOnBattleFinish are stored
        /// unclamped, so any int, negatives included, is kept.
        /// </summary>
        public int energyAction { // cost
            get { return this.Get("energyAction"); }
            set { this.Set("energyAction", value); }
        }
        public int existenceOfficeAction {
            get { return this.Get("existenceOfficeAction"); } // cost
            set { this.Set("existenceOfficeAction", value); }
        }
        public int existenceOfficeHea {
            get { return this.Get("existenceOfficeHea"); } // cost
            set { this.Set("existenceOfficeHea", value); }
        }
        public int healthPercentOfficeHea {
            get { return this.Get("healthPercentOfficeHea"); } // cost
            set { this.Set("healthPercentOfficeHea", value); }
        }
        public int existenceOfficeIncident {
            get { return this.Get("existenceOfficeIncident"); } // cost
            set { this.Set("existenceOfficeIncident", value); }
        }
        public int moodOfficeEntertain {
            get { return this.Get("moodOfficeEntertain"); } // cost
            set { this.Set("moodOfficeEntertain", value); }
        }
        public int moodOfficeTask {
            get { return this.Get("moodOfficeTask"); } // cost
            set { this.Set("moodOfficeTask", value); }
        }
        public int moodBattleVictory {
            get { return this.Get("moodBattleVictory"); }
            set { this.Set("moodBattleVictory", value); }
        }
        public int moodBattleDefeat {
            get { return this.Get("moodBattleDefeat"); }
            set { this.Set("moodBattleDefeat", value); }
        }
        public int workRelationOfficeSocial {
            get { return this.Get("workRelationOfficeSocial"); } // cost
            set { this.Set("workRelationOfficeSocial", value); }
        }
        public int workRelationOfficeLeave {
            get { return this.Get("workRelationOfficeLeave"); } // cost
            set { this.Set("workRelationOfficeLeave", value); }
        }
        public int workPerformanceOfficeLeave {
            get { return this.Get("workPerformanceOfficeLeave"); } // reward
            set { this.Set("workPerformanceOfficeLeave", value); }
        }
        public int workPerformanceOfficeAssessment {
            get { return this.Get("workPerformanceOfficeAssessment"); } // reward
            set { this.Set("workPerformanceOfficeAssessment", value); }
        }

        public int fitnessAction {
            get { return this.Get("fitnessAction"); }
            set { this.Set("fitnessAction", value); }
        }
        public int fitnessHomeRest {
            get { return this.Get("fitnessHomeRest"); }
            set { this.Set("fitnessHomeRest", value); }
        }
        public int fitnessBattleVictory {
            get { return this.Get("fitnessBattleVictory"); }
            set { this.Set("fitnessBattleVictory", value); }
        }
        public int fitnessBattleDefeat {
            get { return this.Get("fitnessBattleDefeat"); }
            set { this.Set("fitnessBattleDefeat", value); }
        }
        public int maxOfficeTasks {
            get { return this.Get("maxOfficeTasks"); }
            set { this.Set("maxOfficeTasks", value); }
        }

        public int healthMinPercentOnBattleFinish {
            get { return this.Get("healthMinPercentOnBattleFinish"); }
            set { this.Set("healthMinPercentOnBattleFinish", value); }
        }

        public int energy {
            get {
                // Energy is read from PlayerPrefs, not from the node. A saved value is clamped to
                // 0..energyMax, and with no saved key the player has full energy.
                if(PlayerPrefs.HasKey("energy")) {
                    return Math.Max(0, Math.Min(PlayerPrefs.GetInt("energy"), this.energyMax));
                } else {
                    return this.energyMax;
                }
            }
            set {
                // The clamped old value is read first so the bar gets the real change. With
                // energyMax 100, a stored 30 and a write of 150, 100 is stored and the bar
                // receives 70.
                int original = this.energy;
                // Written to PlayerPrefs and saved at once, then mirrored into the node; the
                // getter reads only PlayerPrefs.
                PlayerPrefs.SetInt("energy", Math.Max(0, Math.Min(value, this.energyMax)));
                PlayerPrefs.Save();
                this.Set("energy", Math.Max(0, Math.Min(value, this.energyMax)));
                if(gameController != null) {
                    gameController.UpdateEnergyBar(energy - original);
                }
            }
        }
        public int energyRecoverRate {
            get { return this.Get("energyRecoverRate"); }
            // Kept in 0..100.
            set { this.Set("energyRecoverRate", Math.Max(0, Math.Min(value, Player.maxMood))); }
        }
        public int energyRecoverDurationInSecond {
            // The getter floors at 10 seconds even if the node holds less; the setter keeps the
            // value in 10..600.
            get { return Math.Max(10, this.Get("energyRecoverDurationInSecond")); }
            set { this.Set("energyRecoverDurationInSecond", Math.Max(10, Math.Min(value, 600))); }
        }
        public int energyMax {
            get { return this.Get("energyMax"); }
            set {
                // Changing the cap refreshes the energy bar with a fixed 1 instead of a
                // difference. The current energy is clamped to the new cap on its next read.
                this.Set("energyMax", Math.Max(0, Math.Min(value, Player.maxBattleData)));
                if(gameController != null) {
                    gameController.UpdateEnergyBar(1);
                }
            }
        }
        public int mood { // mental health
            get { return this.Get("mood"); }
            set {
                // Clamped to 0..100. The notice shows a fixed word for a rise or a fall, not the
                // amount.
                int tmp = Math.Max(0, Math.Min(value, Player.maxMood));
                int diff = tmp - this.mood;
                int state = diff >= 0 ? 1 : -1;
                if(gameController != null && diff != 0) {
                    gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("mood"), 1, state > 0 ? "變好了" : "變壞了", state);
                }
                this.Set("mood", tmp);
            }
        }
        public int fitness { // fitness level
            get { return this.Get("fitness"); }
            set {
                // Same pattern as mood: 0..100 with a worded notice.
                int tmp = Math.Max(0, Math.Min(value, Player.maxMood));
                int diff = tmp - this.fitness;
                int state = diff >= 0 ? 1 : -1;
                if(gameController != null && diff != 0) {
                    gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("fitness"), 1, state > 0 ? "恢復了" : "變差了", state);
                }
                this.Set("fitness", tmp);
            }
        }
        public int experience {
            get { return this.Get("experience"); } // actually used experience
            set {
                // Capped at the literal 999999, and the notice shows the signed amount.
                int tmp = Math.Max(0, Math.Min(value, 999999));
                int diff = tmp - this.experience;
                int state = diff >= 0 ? 1 : -1;
                if(gameController != null && diff != 0) {
                    gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("experience"), 1, diff.ToString("+#;-#;0"), state);
                }
                this.Set("experience", tmp);
            }
        }
        public int exposure { // based on entertainment
            get { return this.Get("exposure"); }
            set {
                // Clamped to 0..500. Exposure also feeds healthMax and picks the default title, so
                // a change moves both.
                int tmp = Math.Max(0, Math.Min(value, 500));
                int diff = tmp - this.exposure;
                int state = diff >= 0 ? 1 : -1;
                if(gameController != null && diff != 0) {
                    gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("exposure"), 1, diff.ToString("+#;-#;0"), state);
                }
                this.Set("exposure", tmp);
            }
        }

        public string name {
            // An empty or missing name falls back to a built-in name; description does the same.
            get { return (!string.IsNullOrEmpty(this.Get<string>("name"))) ? this.Get<string>("name") : "陽光毒男"; }
        }
        public string description {
            get { return (!string.IsNullOrEmpty(this.Get<string>("description"))) ? this.Get<string>("description") : "自小夢想成為英雄人物，認真讀書但未如理想，初踏社會屢受挫折深感何謂現實，自覺平凡而心灰意冷的小毒男。"; }
        }
        public string title {
            get {
                var title = this.Get<string>("title");
                // With no stored title, the title comes from the catalog entry that matches the
                // current exposure, so it follows exposure.
                if(string.IsNullOrEmpty(title)) { 
                    return GameController.titles.GetByExposure(this.exposure).name;
                }
                return title;
            }
        }
        public int entertainmentMovieLimit {
            get { return this.Get("entertainmentMovieLimit"); }
            set { this.Set("entertainmentMovieLimit", value); }
        }
        public int GetEquipmentCount() {
            // Sums the level of each owned equipment entry: two entries at level 3 count as 6, not
            // 2. GetBookCount does the same for books.
            return this.GetCollection<Model>("equipments", false).Sum(e => e.Get("level"));
        }
        public int GetBookCount() {
            return this.GetCollection<Model>("books", false).Sum(e => e.Get("level"));
        }

        // general
        public int time {
            get { return this.Get("time"); }
            set { this.Set("time", value); }
        }
        public int serverTime {
            get { return this.Get("serverTime"); }
            set { this.Set("serverTime", value); }
        }
        // work related
        public int workExistence { // part of workStatus
            get { return this.Get("workExistence"); }
            set {
                // Clamped to 0..100 with a worded notice.
                int tmp = Math.Max(0, Math.Min(value, Player.maxMood));
                int diff = tmp - this.workExistence;
                int state = diff >= 0 ? 1 : -1;
                if(gameController != null && diff != 0) {
                    gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("workExistence"), 1, state > 0 ? "增加了" : "減少了", state);
                }
                this.Set("workExistence", tmp);
            }
        }
        public int workExperience { // used experience
            get { return this.Get("workExperience"); }
            set {
                // Clamped to 0..9999. A rise shows a word followed by the signed amount in
                // parentheses, for example "+15"; a fall shows only a word.
                int tmp = Math.Max(0, Math.Min(value, Player.maxBattleData));
                int diff = tmp - this.workExperience;
                int state = diff >= 0 ? 1 : -1;
                if(gameController != null && diff != 0) {
                    gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("workExperience"), 1, state > 0 ? "提升了 (" + diff.ToString("+#;-#;0") + ")" : "減少了", state);
                }
                this.Set("workExperience", tmp);
            }
        }
        /// <summary>
        /// Multiplying before dividing keeps precision in integer math: 45 against a position that
        /// needs 60 gives 45*100/60 = 75. The result is not clamped, so it can pass 100 once
        /// workExperience exceeds the requirement.
        /// </summary>
        public int workExperiencePercent { get { return this.workExperience * Player.maxMood / GameController.positions.GetByLevel(this.workPosition).workExperience; } }
        public int workRelation { // part of workStatus
            get { return this.Get("workRelation"); }
            set {
                int tmp = Math.Max(0, Math.Min(value, Player.maxMood));
                int diff = tmp - this.workRelation;
                int state = diff >= 0 ? 1 : -1;
                if(gameController != null && diff != 0) {
                    gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("workRelation"), 1, state > 0 ? "變好了" : "變壞了", state);
                }
                this.Set("workRelation", tmp);
            }
        }
        public int workPerformance {
            get { return this.Get("workPerformance"); }
            set {
                int tmp = Math.Max(0, Math.Min(value, Player.maxMood));
                int diff = tmp - this.workPerformance;
                int state = diff >= 0 ? 1 : -1;
                if(gameController != null && diff != 0) {
                    gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("workPerformance"), 1, state > 0 ? "提升了" : "降低了", state);
                }
                this.Set("workPerformance", tmp);
            }
        }
        public int workPosition { // position
            get { return this.Get("workPosition"); }
            // Clamped between 0 and the highest level in the position catalog. The title label is
            // then set from the stored, clamped level.
            set { this.Set("workPosition", Math.Max(0, Math.Min(value, GameController.positions.GetMaxLevel()))); if(this.gameController != null) { this.gameController.lblTitle.text = GameController.positions.GetByLevel(this.workPosition).name; } }
        }
        public int workMeetingExtra {
            get { return this.Get("workMeetingExtra"); } // battle, office event
            // The four work extras are each kept in 0..100.
            set { this.Set("workMeetingExtra", Math.Max(0, Math.Min(value, Player.maxMood))); }
        }
        public int workDealingExtra {
            get { return this.Get("workDealingExtra"); } // battle, office event
            set { this.Set("workDealingExtra", Math.Max(0, Math.Min(value, Player.maxMood))); }
        }
        public int workPresentationExtra {
            get { return this.Get("workPresentationExtra"); } // battle, office event
            set { this.Set("workPresentationExtra", Math.Max(0, Math.Min(value, Player.maxMood))); }
        }
        public int workPracticeExtra {
            get { return this.Get("workPracticeExtra"); } // battle, office event
            set { this.Set("workPracticeExtra", Math.Max(0, Math.Min(value, Player.maxMood))); }
        }
        /// <summary>
        /// Counts the direct children of the saved incidents node; GetChallengeCount does the same
        /// for challenges.
        /// </summary>
        public int GetIncidentCount() { return this.GetJSON("incidents").Children.Count(); }
        /// <summary>
        /// Counts only the saved stories whose isForExplore flag is true.
        /// </summary>
        public int GetStoryCount() { return this.GetCollection<Model>("stories", false).Count(m => m.Get<bool>("isForExplore")); }
        public int GetChallengeCount() { return this.GetJSON("challenges").Children.Count(); }

        // basic
        public int strength {
            get { return this.Get("strength"); }
            set {
                // The five basic stats share this pattern: clamp to 0..40, then raise a notice
                // with the signed change.
                int tmp = Math.Max(0, Math.Min(value, Player.maxBasic));
                int diff = tmp - this.strength;
                int state = diff >= 0 ? 1 : -1;
                if(gameController != null && diff != 0) {
                    gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("strength"), 1, diff.ToString("+#;-#;0"), state);
                }
                this.Set("strength", tmp);
            }
        }
        public int body {
            get { return this.Get("body"); }
            set {
                int tmp = Math.Max(0, Math.Min(value, Player.maxBasic));
                int diff = tmp - this.body;
                int state = diff >= 0 ? 1 : -1;
                if(gameController != null && diff != 0) {
                    gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("body"), 1, diff.ToString("+#;-#;0"), state);
                }
                this.Set("body", tmp);
            }
        }
        public int speed {
            get { return this.Get("speed"); }
            set {
                int tmp = Math.Max(0, Math.Min(value, Player.maxBasic));
                int diff = tmp - this.speed;
                int state = diff >= 0 ? 1 : -1;
                if(gameController != null && diff != 0) {
                    gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("speed"), 1, diff.ToString("+#;-#;0"), state);
                }
                this.Set("speed", tmp);
            }
        }
        public int mind {
            get { return this.Get("mind"); }
            set {
                int tmp = Math.Max(0, Math.Min(value, Player.maxBasic));
                int diff = tmp - this.mind;
                int state = diff >= 0 ? 1 : -1;
                if(gameController != null && diff != 0) {
                    gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("mind"), 1, diff.ToString("+#;-#;0"), state);
                }
                this.Set("mind", tmp);
            }
        }
        public int luck {
            get { return this.Get("luck"); }
            set {
                int tmp = Math.Max(0, Math.Min(value, Player.maxBasic));
                int diff = tmp - this.luck;
                int state = diff >= 0 ? 1 : -1;
                if(gameController != null && diff != 0) {
                    gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("luck"), 1, diff.ToString("+#;-#;0"), state);
                }
                this.Set("luck", tmp);
            }
        }

        // student
        public int coreStyle {
            get { return this.Get("coreStyle"); }
            // Each student core has its own cap: style 0..3, spell 0..5 and foundation 0..2.
            // coreSpell multiplies into manaMax and coreFoundation into healthMax.
            set { this.Set("coreStyle", Math.Max(0, Math.Min(value, 3))); }
        }
        public int coreSpell {
            get { return this.Get("coreSpell"); }
            set { this.Set("coreSpell", Math.Max(0, Math.Min(value, 5))); }
        }
        public int coreFoundation {
            get { return this.Get("coreFoundation"); }
            set { this.Set("coreFoundation", Math.Max(0, Math.Min(value, 2))); }
        }
        public int coreFighting {
            get { return this.Get("coreFighting"); }
            // The six combat cores are kept in 0..20. Each is multiplied by its foundation rate in
            // the battle formulas below.
            set { this.Set("coreFighting", Math.Max(0, Math.Min(value, 20))); }
        }
        public int coreTackle {
            get { return this.Get("coreTackle"); }
            set { this.Set("coreTackle", Math.Max(0, Math.Min(value, 20))); }
        }
        public int coreTolerance {
            get { return this.Get("coreTolerance"); }
            set { this.Set("coreTolerance", Math.Max(0, Math.Min(value, 20))); }
        }
        public int coreProtection {
            get { return this.Get("coreProtection"); }
            set { this.Set("coreProtection", Math.Max(0, Math.Min(value, 20))); }
        }
        public int coreQuickness {
            get { return this.Get("coreQuickness"); }
            set { this.Set("coreQuickness", Math.Max(0, Math.Min(value, 20))); }
        }
        public int coreSensitivity {
            get { return this.Get("coreSensitivity"); }
            set { this.Set("coreSensitivity", Math.Max(0, Math.Min(value, 20))); }
        }

        public int coreFightingMax {
            // The Max counterparts use the same 0..20 clamp, but nothing here ties a core value to
            // its Max.
            get { return this.Get("coreFightingMax"); }
            set { this.Set("coreFightingMax", Math.Max(0, Math.Min(value, 20))); }
        }
        public int coreTackleMax {
            get { return this.Get("coreTackleMax"); }
            set { this.Set("coreTackleMax", Math.Max(0, Math.Min(value, 20))); }
        }
        public int coreToleranceMax {
            get { return this.Get("coreToleranceMax"); }
            set { this.Set("coreToleranceMax", Math.Max(0, Math.Min(value, 20))); }
        }
        public int coreProtectionMax {
            get { return this.Get("coreProtectionMax"); }
            set { this.Set("coreProtectionMax", Math.Max(0, Math.Min(value, 20))); }
        }
        public int coreQuicknessMax {
            get { return this.Get("coreQuicknessMax"); }
            set { this.Set("coreQuicknessMax", Math.Max(0, Math.Min(value, 20))); }
        }
        public int coreSensitivityMax {
            get { return this.Get("coreSensitivityMax"); }
            set { this.Set("coreSensitivityMax", Math.Max(0, Math.Min(value, 20))); }
        }

        public int coreFist {
            // These seven cores range over 1..10. The getter also floors at 1, so a missing key
            // reads as 1.
            get { return Math.Max(1, this.Get("coreFist")); }
            set { this.Set("coreFist", Math.Max(1, Math.Min(value, 10))); }
        }
        public int coreFinger {
            get { return Math.Max(1, this.Get("coreFinger")); }
            set { this.Set("coreFinger", Math.Max(1, Math.Min(value, 10))); }
        }
        public int coreKick {
            get { return Math.Max(1, this.Get("coreKick")); }
            set { this.Set("coreKick", Math.Max(1, Math.Min(value, 10))); }
        }
        public int coreBlade {
            get { return Math.Max(1, this.Get("coreBlade")); }
            set { this.Set("coreBlade", Math.Max(1, Math.Min(value, 10))); }
        }
        public int coreSpear {
            get { return Math.Max(1, this.Get("coreSpear")); }
            set { this.Set("coreSpear", Math.Max(1, Math.Min(value, 10))); }
        }
        public int coreHidden {
            get { return Math.Max(1, this.Get("coreHidden")); }
            set { this.Set("coreHidden", Math.Max(1, Math.Min(value, 10))); }
        }
        public int coreBreath {
            get { return Math.Max(1, this.Get("coreBreath")); }
            set { this.Set("coreBreath", Math.Max(1, Math.Min(value, 10))); }
        }

        public int equipmentCapacity {
            get { return this.Get("equipmentCapacity"); } //配必量
            // Stored unclamped.
            set { this.Set("equipmentCapacity", value); }
        }
        public int equipmentAmount { 
            get {
                var equipments = this.GetCollection<Model>("equipments", false);
                // Entries whose catalog equipment is flagged ignoreCapacity do not count against
                // capacity. The others add up by level, not by number.
                return equipments
                    .Where(equipment => !GameController.equipments.collection.Any(e => e.id == equipment.Get<string>("id") && e.ignoreCapacity))
                    .Sum(item => item.Get("level"));
            }
        }

        /// <summary>
        /// round and lastCellAction are not saved and start at 0 on each new Player.
        /// </summary>
        public int round { get; set; }    // winner has higher round in fight
        public int lastCellAction { get; set; }

        /// <summary>
        /// 0 marks the player and any positive id marks an NPC, which isNPC tests.
        /// </summary>
        public int ai { get { return this.Get("ai"); } }    // ai id: 0 for player; > 0 : ai
        public bool isNPC { get { return this.Get("ai") > 0; } }

        public int healthBase {
            get { return this.Get("healthBase"); }
            set {
                // Clamped to 0..9999, with a notice showing the signed change.
                int tmp = Math.Max(0, Math.Min(value, Player.maxBattleData));
                int diff = tmp - this.healthBase;
                int state = diff >= 0 ? 1 : -1;
                if(gameController != null && diff != 0) {
                    gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("healthBase"), 1, diff.ToString("+#;-#;0"), state);
                }
                this.Set("healthBase", tmp);
            }
        }
        public int health { // hp current
            // The stored health is clamped to 0..healthMax on every read. A drop in healthMax
            // lowers health without any write, while a rise leaves health where it was.
            get { return Math.Max(Math.Min(this.Get("health"), healthMax), 0); }
            set {
                // The old value is read through the clamped getter, so the bar receives the true
                // change.
                int original = this.health;
                this.Set("health", Math.Max(Math.Min(value, healthMax), 0));
                if(gameController != null) {
                    gameController.UpdateHealthBar(health - original);
                }
            }
        }
        public int healthMax {
            // Example: healthBase 200; exposure 10 times coreFoundation 2 times a foundation rate
            // of 5 adds 100; body 10 adds 500. That gives 800, capped at 9999.
            get { return Math.Min(healthBase + exposure * coreFoundation * GameController.foundations.GetFoundationRateByPropertyKey("coreFoundation") + body * 50, Player.maxBattleData); } // hp max
        }
        public int healthLost {
            // Never negative, since health is clamped to healthMax.
            get { return healthMax - health; }
        }
        public int healthRecoverExtra {
            get { return this.Get("healthRecoverExtra"); } // battle, office event
            set { this.Set("healthRecoverExtra", Math.Max(0, Math.Min(value, Player.maxBattleData))); }
        }

        public int manaBase { // mp base
            get { return this.Get("manaBase"); }
            set {
                int tmp = Math.Max(0, Math.Min(value, Player.maxBattleData));
                int diff = tmp - this.manaBase;
                int state = diff >= 0 ? 1 : -1;
                if(gameController != null && diff != 0) {
                    gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("manaBase"), 1, diff.ToString("+#;-#;0"), state);
                }
                this.Set("manaBase", tmp);
            }
        }
        public int mana { // mp current
            // Clamped to 0..manaMax on every read, the same way as health.
            get { return Math.Max(Math.Min(this.Get("mana"), manaMax), 0); }
            set {
                // As in the health setter, the old value is taken first, so the bar is told the
                // change.
                int original = this.mana;
                this.Set("mana", Math.Max(Math.Min(value, manaMax), 0));
                if(gameController != null) {
                    gameController.UpdateManaBar(mana - original);
                }
            }
        }
        public int manaMax {
            // Each read rebuilds the whole spell list through spellsLevelTotal. Example: manaBase
            // 50; mind 10 adds 200; a total spell level of 6 with coreSpell 1 and rate 3 adds 18.
            // That gives 268.
            get { return Math.Min(manaBase + mind * 20 + spellsLevelTotal * coreSpell * GameController.foundations.GetFoundationRateByPropertyKey("coreSpell"), Player.maxBattleData); } // mp max
        }

        /// <summary>
        /// Clamped to 1..9999, so a hit deals at least 1 even with a negative attackExtra.
        /// </summary>
        public int attackCurrent { get { return Math.Max(1, Math.Min(Player.maxBattleData, attack + attackExtra)); }} // actual damage per hit
        public int attackExtra { get; set; }
        /// <summary>
        /// Mood scales attack in bands of 20: mood/20*10+80 gives 80 for 0..19, 90, 100, 110, and
        /// 120 for 80..99. Mood is capped at 99, so 100 stays in the 120 band. Example: attackBase
        /// 50, strength 10 (adds 50) and coreFighting 4 at rate 5 (adds 20) make 120; mood 65 gives
        /// 110, so 120*110/100 = 132.
        /// </summary>
        public int attack { get { return (attackBase + strength * 5 + coreFighting * GameController.foundations.GetFoundationRateByPropertyKey("coreFighting")) * (Math.Min(99, this.mood) / 20 * 10 + 80) / Player.maxMood ; } }
        public int attackBase {
            get { return this.Get("attackBase"); }
            set {
                int tmp = Math.Max(0, Math.Min(value, Player.maxBattleData));
                int diff = tmp - this.attackBase;
                int state = diff >= 0 ? 1 : -1;
                if(gameController != null && diff != 0) {
                    gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("attackBase"), 1, diff.ToString("+#;-#;0"), state);
                }
                this.Set("attackBase", tmp);
            }
        }

        /// <summary>
        /// The result runs from 25 to 100 and falls as defense rises. Defense 30 gives 70; defense
        /// 90 would give 10 and is raised to 25; a negative total stops at 100. shieldCurrent works
        /// the same way.
        /// </summary>
        public int defenseCurrent { get { return Math.Max(25, Math.Min(Player.maxMood, Player.maxMood - (this.defense + this.defenseExtra))); } } // looks like a percentage
        public int defenseExtra { get; set; }
        /// <summary>
        /// Body adds in steps of 4 through integer division: body 10 adds 2.
        /// </summary>
        public int defense { get { return coreTolerance * GameController.foundations.GetFoundationRateByPropertyKey("coreTolerance") + body / 4 + this.defenseBase; } }
        public int defenseBase { get { return this.Get<int>("defenseBase"); } }

        public int shieldCurrent { get { return Math.Max(25, Math.Min(Player.maxMood, Player.maxMood - (this.shield + this.shieldExtra))); } }
        public int shieldExtra { get; set; }
        public int shield { get { return coreProtection * GameController.foundations.GetFoundationRateByPropertyKey("coreProtection") + body / 4 + this.shieldBase; } }
        public int shieldBase { get { return this.Get<int>("shieldBase"); } }

        /// <summary>
        /// Unlike defense and shield, dodge and hitrate have no clamp.
        /// </summary>
        public int dodgeCurrent { get { return this.dodge + this.dodgeExtra; } }
        public int dodgeExtra { get; set; }
        public int dodge { get { return coreQuickness * GameController.foundations.GetFoundationRateByPropertyKey("coreQuickness") + speed + this.dodgeBase; } }
        public int dodgeBase { get { return this.Get<int>("dodgeBase"); } }

        public int hitrateCurrent { get { return this.hitrate + this.hitrateExtra; } }
        public int hitrateExtra { get; set; }
        public int hitrate { get { return coreSensitivity * GameController.foundations.GetFoundationRateByPropertyKey("coreSensitivity") + luck + this.hitrateBase; } }
        public int hitrateBase { get { return this.Get<int>("hitrateBase"); } }

        // 120
        public int explodeCurrent { get; set; }
        /// <summary>
        /// explodeCurrent, explodeExtra, tackleCurrent and tackleExtra are plain in-memory values
        /// with no link to explode or tackle in this class.
        /// </summary>
        public int explodeExtra { get; set; }
        /// <summary>
        /// Starts from 120 and adds strength and explodeBase.
        /// </summary>
        public int explode { get { return 120 + this.strength + this.explodeBase; } }
        /// <summary>
        /// A stored value is treated as a total that includes 120, so only the excess is added. A
        /// stored 150 gives 30, making explode 150 plus strength. A missing or 0 value adds
        /// nothing, and a value below 120 subtracts.
        /// </summary>
        public int explodeBase { get { int val = this.Get<int>("explodeBase"); return (val > 0) ? val - 120: 0; } }

        public int tackleCurrent { get; set; }
        public int tackleExtra { get; set; }
        /// <summary>
        /// Speed counts five times here.
        /// </summary>
        public int tackle { get { return this.tackleBase + this.speed * 5 + coreTackle * GameController.foundations.GetFoundationRateByPropertyKey("coreTackle"); } }
        public int tackleBase {
            get { return this.Get("tackleBase"); }
            set {
                int tmp = Math.Max(0, Math.Min(value, Player.maxBattleData));
                int diff = tmp - this.tackleBase;
                int state = diff >= 0 ? 1 : -1;
                if(gameController != null && diff != 0) {
                    gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("tackleBase"), 1, diff.ToString("+#;-#;0"), state);
                }
                this.Set("tackleBase", tmp);
            }
        }
        public int battleExperiencePercentExtra {
            get { return this.Get("battleExperiencePercentExtra"); }
            // Kept in 0..100.
            set { this.Set("battleExperiencePercentExtra", Math.Max(0, Math.Min(value, Player.maxMood))); }
        }

        public List<Style> styles {
            get {
                var list = new List<Style>();
                // Joins each saved style entry with the style catalog by id. Entries whose id is
                // not in the catalog are skipped. Each kept entry becomes a new Style built from
                // catalog data, with the saved level, selected and strike laid over it. The list
                // is built anew on every read.
                foreach(JSONNode node in this.jsonNode["styles"].Children) {
                    var saved = new Model(node);
                    var item = GameController.styles.GetStyleById(saved.Get<string>("id"));
                    if(item == null) {
                        continue;
                    }
                    var sty = new Style(item.jsonNode);
                    sty.level = saved.Get("level");
                    sty.selected = saved.Get<bool>("selected");
                    sty.strike = saved.Get<bool>("strike");
                    list.Add(sty);
                }
                return list;
            }
        }
        public Style strike { get; set; }
        public List<Style> selectedStyles { get; set; }
        public void ResetSelectedStyles() {
            // styles is read twice, so strike and the members of selectedStyles are separate
            // objects even when they describe the same style; match them by id, not by reference.
            this.selectedStyles = new List<Style>(this.styles.Where(s => s.selected).ToList());
            this.strike = this.styles.FirstOrDefault(s => s.strike);
        }
        public int GetStyleLevel(Style style) {
            // Reads the saved level through a dotted key built from the style id.
            return this.Get("styles." + style.id + ".level");
        }
        public bool GetStyleIsStrike(Style style) {
            return this.Get<bool>("styles." + style.id + ".strike");
        }
        public void SetStyleStrike(Style style) {
            // The old strike flag, when there is one (set by ResetSelectedStyles), is cleared
            // through this.strike. The flags are written as the strings "true" and "false".
            if (this.strike != null) {
                this.Set("styles." + this.strike.id + ".strike", "false");
            }
            // ResetSelectedStyles must run before this so that this.strike reflects the saved
            // flag. With strike null, an earlier saved true flag stays set.
            this.Set("styles." + style.id + ".strike", "true");
            this.strike = style;
        }
        public bool GetStyleSelected(Style style) {
            return this.Get<bool>("styles." + style.id + ".selected");
        }
        public void SetStyleSelected(Style style) {
            // Only sets the saved flag. It clears no other style and leaves selectedStyles as it
            // is until ResetSelectedStyles runs again, so several styles can be selected at once.
            this.Set("styles." + style.id + ".selected", "true");
        }

        public List<Spell> spells {
            get {
                var list = new List<Spell>();
                // Same join as styles but against the spell catalog, carrying level and selected.
                foreach(JSONNode node in this.jsonNode["spells"].Children) {
                    var saved = new Model(node);
                    var item = GameController.spells.GetSpellById(saved.Get<string>("id"));
                    if(item == null) {
                        continue;
                    }
                    var spe = new Spell(item.jsonNode);
                    spe.level = saved.Get("level");
                    spe.selected = saved.Get<bool>("selected");
                    list.Add(spe);
                }
                return list;
            }
        }
        public int spellsLevelTotal {
            // Rebuilds the spell list on every read.
            get { return this.spells.Sum(s => s.level); }
        }
        public Spell selectedSpell { get; set; }
        public void ResetSelectedSpell() {
            // null when no saved spell is flagged selected.
            this.selectedSpell = this.spells.FirstOrDefault(s => s.selected);
        }
        public int GetSpellLevel(Spell spell) {
            return this.Get("spells." + spell.id + ".level");
        }
        public bool GetSpellIsSelected(Spell spell) {
            return this.Get<bool>("spells." + spell.id + ".selected");
        }
        public void SetSpellSelected(Spell spell) {
            // Only one spell can be selected: the previous one, when ResetSelectedSpell found one,
            // is cleared first.
            if (this.selectedSpell != null) {
                this.Set("spells." + this.selectedSpell.id + ".selected", "false");
            }
            // As with strikes, the clear above works only if selectedSpell already holds the
            // previous choice.
            this.Set("spells." + spell.id + ".selected", "true");
            this.selectedSpell = spell;
        }

        public List<Item> items {
            get {
                var list = new List<Item>();
                // Joins the saved items with the item catalog; the purchased and used quantities
                // come from the save.
                foreach(JSONNode node in this.jsonNode["items"].Children) {
                    var saved = new Model(node);
                    var item = GameController.items.GetItemById(saved.Get<string>("id"));
                    if(item == null) {
                        continue;
                    }
                    var owned = new Item(item.jsonNode);
                    owned.purchasedQty = saved.Get("purchasedQty");
                    owned.usedQty = saved.Get("usedQty");
                    list.Add(owned);
                }
                return list;
            }
        }
        public Item GetItemById(string id) {
            // Returns null for an id that is not owned or whose catalog entry is missing.
            return this.items.FirstOrDefault(i => i.id == id);
        }

        public string id {
            // The saved id, with no fallback.
            get { return this.Get<string>("id"); }
        }

        #endregion
    }
}
