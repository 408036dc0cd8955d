/*
 * Tests that drive the game as a player would, typing the Play helper's commands ("click", "look",
 * "set", "quit") into the scene that the start builds. They check both what was printed and the
 * player's fields on Me. Each test starts its own game with NewGame or Boot. It then forces the
 * case it wants by writing Me's fields directly (workExistence, energy, day, incident flags) or by
 * seeding UnityEngine.Random. Restart and NextIncident are shared with other test classes.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using WorkingHero.Controller;
using WorkingHero.Data;
using WorkingHero.Helper;
using WorkingHero.Start;
using Xunit;
using static WorkingHero.Tests.Play;

namespace WorkingHero.Tests
{
    /// <summary>
    /// Jobs 1-12 of JOBS.md (the menu, the opening, the volume, the day and its places), played
    /// through the scene that the start builds with the player's typed commands.
    /// </summary>
    public class JobsDay : IDisposable
    {

        /// <summary>No handler failed in the game loop while the test played.</summary>
        public void Dispose()
        {
            // xUnit disposes each test's instance after it runs, so an exception that a handler
            // threw inside the game loop fails the test even when every assert passed.
            Assert.Empty(Host.Exceptions);
        }

        /// <summary>Starts the game again on the same PlayerPrefs file, as a second run of the start.</summary>
        internal static string Restart()
        {
            // The running game is quit before Host.Reset, and the path is written back after the
            // reset, so Boot starts on fresh engine state over the first run's PlayerPrefs file.
            Run("quit");
            Host.Reset();
            PlayerPrefs.FilePath = PlayerPrefs.FilePath;
            return Program.Boot(ServerUrl + "/save");
        }

        [Fact]
        public void StartBeginsANewGameThenResumesTheLiveSave()
        {
            // The place line may come from either NewGame's own output or the following look, so
            // both are searched together.
            Assert.Contains("place: 公司   day: 第 1 年 9 月 1 日 (三)", NewGame() + Run("look"));
            Assert.Equal(5000, Me.cash);
            // Day 2 starts with this in the live save.
            Me.workExistence = 0;
            Me.cash = 1234;
            Run("click OfficeHea");

            // After the restart the menu shows again, and StartGame resumes the saved day 2 (a
            // Thursday) rather than playing the opening.
            Restart();
            Assert.StartsWith("menu", Run("look"));
            Run("click StartGame");
            string screen = Run("look");
            Assert.Contains("place: 公司   day: 第 1 年 9 月 2 日 (四)", screen);
            Assert.DoesNotContain("opening", screen);
            Assert.Equal(1234, Me.cash);
        }

        [Fact]
        public void OpeningShowsOneSlidePerTapThenTheDayOneGuide()
        {
            // Boot without NewGame leaves no save behind it, so StartGame plays the opening
            // slides.
            Boot();
            Run("click StartGame");
            Assert.Contains("opening: opening01", Run("look"));
            Run("click ChangeOpeningSlide");
            Assert.Contains("opening: opening02", Run("look"));
            // The last slide: the day starts behind it.
            Run("click ChangeOpeningSlide");
            Assert.Contains("opening: opening03", Run("look"));
            // While the last slide still shows, the day label already reads day 1.
            Assert.Equal("第 1 年 9 月 1 日 (三)", Game.lblDay.text);

            // The third tap closes the opening and prints the first playing guide; on day one only
            // OfficeHea and OpenPractice are offered.
            Assert.Contains(Shown("playingGuide01"), Run("click ChangeOpeningSlide"));
            string screen = Run("look");
            Assert.DoesNotContain("opening", screen);
            Assert.Contains("buttons: OfficeHea  OpenPractice", screen);
        }

        [Fact]
        public void VolumesAreStoredAndAppliedOnTheNextStart()
        {
            Boot();
            // Each slider value is stored under its own PlayerPrefs key and applied at once to the
            // game's music source and the button sound.
            Run("set MusicVolume 0.3");
            Run("set SoundVolume 0.6");
            Assert.Equal(0.3f, PlayerPrefs.GetFloat("musicVol"));
            Assert.Equal(0.6f, PlayerPrefs.GetFloat("soundVol"));
            Assert.Equal(0.3f, Game.GetComponent<AudioSource>().volume);
            Assert.Equal(0.6f, Game.buttonSoundController.playSource.volume);

            // On the next start the stored values set the sliders and also reach the menu panel's
            // music and the battle's sound, which were not touched before the restart.
            Restart();
            Assert.Contains("sliders: MusicVolume 0.30  SoundVolume 0.60", Run("look"));
            Assert.Equal(0.3f, Game.GetComponent<AudioSource>().volume);
            Assert.Equal(0.3f, Program.Scene.Main.objMenuPanel.GetComponent<AudioSource>().volume);
            Assert.Equal(0.6f, Game.buttonSoundController.playSource.volume);
            Assert.Equal(0.6f, Program.Scene.Battle.battleSoundController.playSource.volume);
        }

        [Fact]
        public void DayStartsAtTheOfficeOnWeekdaysAtHomeOnWeekendsOrWhereForcedAndIsSaved()
        {
            // Day 1 is a Wednesday, so ToSaturday leads to day 4, which is saved in the live
            // save's JSON as "4".
            NewGame();
            Assert.Equal(3, GameController.tasksToday.collection.Count);
            ToSaturday();
            Assert.Contains("place: 家中   day: 第 1 年 9 月 4 日 (六)", Run("look"));
            Assert.Equal("4", SimpleJSON.JSON.Parse(PlayerPrefs.GetString(SaveKey))["day"].Value);

            // Sunday would be at home.
            Me.daysForceWork = 1;
            // The reference taken here shows that the forced office Sunday builds a fresh task
            // collection, again of three tasks, rather than reusing Saturday's.
            TaskCollection before = GameController.tasksToday;
            Assert.Contains(Shown("forceWork"), Run("click HomeRest"));
            Assert.Contains("place: 公司   day: 第 1 年 9 月 5 日 (日)", Run("look"));
            Assert.NotSame(before, GameController.tasksToday);
            Assert.Equal(3, GameController.tasksToday.collection.Count);
            Assert.Equal("5", SimpleJSON.JSON.Parse(PlayerPrefs.GetString(SaveKey))["day"].Value);
        }

        [Fact]
        public void OfficeActionsChangeTheirStatsAndEndTheDayUnlessEnergyIsShort()
        {
            NewGame();
            // Monday: four office days ahead.
            Me.day = 6;
            string Act(string button, string notice)
            {
                // Each action first clears workExistence so that no incident interrupts it, and it
                // must end the day by exactly one.
                Me.workExistence = 0;
                int day = Me.day;
                string shown = Run("click " + button);
                Assert.Contains(Shown(notice), shown);
                Assert.Equal(day + 1, Me.day);
                return shown;
            }

            // Health starts at 100 so that the rise from OfficeHea can be seen.
            Me.health = 100;
            Act("OfficeHea", "officeHea");
            Assert.True(Me.health > 100);
            int experience = Me.experience;
            // OfficePractice is inside the practice popup, so the popup is opened first.
            Run("click OpenPractice");
            Act("OfficePractice", "officePractice");
            Assert.True(Me.experience > experience);
            // The day's action itself: mood -4 (fitness 40-59), relation -2.
            int mood = Me.mood;
            Act("OfficeEntertain", "officeEntertain");
            Assert.Equal(mood + Me.moodOfficeEntertain - 4, Me.mood);
            int relation = Me.workRelation;
            Act("OfficeSocial", "officeSocial");
            Assert.Equal(relation + Me.workRelationOfficeSocial - 2, Me.workRelation);
            // After the four office days energy reads 60 and daysLazy 4.
            Assert.Equal(60, Me.energy);
            Assert.Equal(4, Me.daysLazy);

            // Energy 9 is too little for OfficeSocial; the refusal leaves both the day (still 10)
            // and the energy unchanged.
            Me.energy = 9;
            Assert.Contains(Shown("insufficientEnergy"), Run("click OfficeSocial"));
            Assert.Equal(10, Me.day);
            Assert.Equal(9, Me.energy);
        }

        [Fact]
        public void LeaveRefusedOnceBlocksTheDayAndGrantedSendsHomeWithAPenalty()
        {
            NewGame();
            // A 5 % chance, and a roll above it.
            Me.fitness = 100;
            Me.workPerformance = 0;
            UnityEngine.Random.InitState(1);
            Assert.Contains(Shown("officeLeaveFail"), Run("click OfficeLeave"));
            // A second request on the same day is refused outright.
            Assert.Contains(Shown("officeLeaveNoMore"), Run("click OfficeLeave"));

            Me.workExistence = 0;
            // OfficeHea ends day 1 with no incident, so the leave can be asked for again on day 2.
            Run("click OfficeHea");
            // A chance above 100 %.
            Me.fitness = 0;
            Me.workPerformance = 20;
            // A granted leave prints both notices, sends the player home, fines one daily salary
            // and counts one day of leave.
            string shown = Run("click OfficeLeave");
            Assert.Contains(Shown("officeLeave1"), shown);
            Assert.Contains(Shown("officeLeave"), shown);
            Assert.Contains("place: 家中   day: 第 1 年 9 月 2 日 (四)", Run("look"));
            Assert.Equal(Me.dailySalary, Me.penalty);
            Assert.Equal(1, Me.daysLeave);
        }

        [Fact]
        public void TasksRaiseTheirLevelOrAtTheLastGrantWorkExperience()
        {
            NewGame();
            Me.workExistence = 0;
            Run("click OpenTask");
            string popup = Run("look");
            foreach (Task task in GameController.tasksToday.collection)
                Assert.Contains(task.id + ": " + task.Get<string>("name"), popup);
            // A task with maxLevel 1 finishes on its first click: it grants work experience, its
            // level reads 0 afterwards, and the day ends.
            Task once = GameController.tasksToday.collection.First(t => t.maxLevel == 1);
            Assert.Contains(Shown("officeTask"), Run("click " + once.id + "/Button"));
            Assert.True(Me.workExperience > 0);
            Assert.Equal(0, Me.Get("tasks." + once.id + ".level"));
            Assert.Equal(2, Me.day);

            Me.workExistence = 0;
            int mood = Me.mood;
            // A longer task only climbs to level 1; the popup then shows its progress as "1/" and
            // its maxLevel.
            Task longer = GameController.tasksToday.collection.First(t => t.maxLevel > 1);
            Run("click OpenTask");
            Run("click " + longer.id + "/Button");
            Assert.Equal(1, Me.Get("tasks." + longer.id + ".level"));
            // The task's own mood change, plus the same -4 as entertaining in the office test.
            Assert.Equal(mood + Me.moodOfficeTask - 4, Me.mood);
            Run("click OpenTask");
            Assert.Contains(longer.id + ": " + longer.Get<string>("name") + " | " + longer.Get<string>("description") + " | 1/" + longer.maxLevel, Run("look"));
        }

        /// <summary>Leaves only the given office incident to be drawn, for sure, by the next office action.</summary>
        internal static void NextIncident(string id)
        {
            // Unlike JobsBattle.OpenIncident, this closes only these four ids and neither acts nor
            // taps. workExistence 100 makes the next office action draw an incident, which can
            // then only be the one left open.
            foreach (string other in new[] { "inc01", "inc02", "inc03", "inc04" }.Where(i => i != id))
                Me.Set("incidents." + other + ".closed", 1);
            Me.workExistence = 100;
        }

        [Fact]
        public void OfficeIncidentOpensFromItsFrameAndItsOptionActsAfterTheResult()
        {
            NewGame();
            // A roll that hits with every incident closed goes on with the day.
            NextIncident("inc03");
            // With inc03 closed as well, every listed incident is closed; the draw finds nothing
            // and the day simply goes on to day 2.
            Me.Set("incidents.inc03.closed", 1);
            Run("click OfficeSocial");
            Assert.Equal(2, Me.day);

            // The practice popup closes for the incident's own.
            Me.Set("incidents.inc03.closed", 0);
            Me.workExistence = 100;
            // The incident is raised from inside the practice popup, and its frame ("incident!")
            // has to be tapped before the incident's own popup opens.
            Run("click OpenPractice");
            Run("click OfficePractice");
            Assert.Contains("incident!", Run("look"));
            Run("click OnClick");
            string popup = Run("look");
            Assert.Contains("Title: 流感爆發", popup);
            Assert.Contains("0: 請病假回家", popup);
            Assert.Contains("1: 帶病上班", popup);
            Run("click 0/Button");
            Assert.Contains("Description: 明天你要留在家中休息。", Run("look"));
            // Option 0 acts only once the result is confirmed: the next day, Friday, is spent at
            // home, and the incident's count rises to 1.
            Assert.Contains(Shown("forceHome"), Run("click OnResultConfirmed"));
            Assert.Contains("place: 家中   day: 第 1 年 9 月 3 日 (五)", Run("look"));
            Assert.Equal(1, Me.Get("incidents.inc03.count"));
        }

        [Fact]
        public void IncidentOptionWithAnAdActsAfterTheRewardedVideo()
        {
            NewGame();
            NextIncident("inc01");
            Run("click OfficeSocial");
            Run("click OnClick");
            int cash = Me.cash;
            // Option 2 of inc01 plays the rewarded video and pays two daily salaries before the
            // result is confirmed.
            string shown = Run("click 2/Button");
            Assert.Contains("ad: rewardedVideo", shown);
            Assert.Equal(cash + 2 * Me.dailySalary, Me.cash);
            Run("click OnResultConfirmed");
            Assert.Equal(2, Me.day);
        }

        [Fact]
        public void IncidentOptionWithAnNpcActsOnTheOutcomeOfItsBattle()
        {
            NewGame();
            NextIncident("inc02");
            Run("click OfficeSocial");
            Run("click OnClick");
            int relation = Me.workRelation;
            // resultType 1: the relation rises on victory only; quitting loses.
            Run("click 0/Button");
            Assert.Contains("opponent health", Run("look"));
            // Two taps with no wait between them quit, since a wait of two seconds would forget
            // the first tap. Quitting counts as a loss, so the relation stays put and the day
            // moves to day 2 at the office.
            Run("click QuitBattle");
            Run("click QuitBattle");
            Assert.Equal(relation, Me.workRelation);
            Assert.Contains("place: 公司   day: 第 1 年 9 月 2 日 (四)", Run("look"));
        }

        [Fact]
        public void ChallengesSpendExperienceOnAnIncidentOfTheirPoolUnlessLockedOrShort()
        {
            NewGame();
            Me.workExistence = 0;
            Run("click OpenChallenge");
            string popup = Run("look");
            // ch03 is listed with its unlock text but has no button while it is locked.
            Assert.Contains("ch03: 主管特訓 | 升職至初級職員後開放", popup);
            Assert.Null(Program.FindButton("ch03/Button"));
            Me.experience = 10;
            Assert.Contains(Shown("insufficientExperience"), Run("click ch01/Button"));
            Assert.Equal(10, Me.experience);

            Me.experience = 100;
            Run("click ch01/Button");
            // Entering ch01 costs 30 experience: 100 - 30 = 70. A balance of 10 was refused and
            // left untouched.
            Assert.Equal(70, Me.experience);
            Run("click OnClick");
            Assert.Equal("ch01", Game.popupIncident.GetComponent<PopupIncidentHelper>().incident.pool);
            // The second option of each ch01 incident completes a level without a battle.
            Run("click 1/Button");
            Run("click OnResultConfirmed");
            Assert.Equal(1, Me.Get("challenges.ch01.level"));
            Assert.Equal(2, Me.day);
        }

        [Fact]
        public void EndOfDayAssessesPaysBillsAndSalaryUploadsUpdatesIconsAndTurnsTheDay()
        {
            NewGame();
            // Sunday and the 30th of the month: the rent (week 26) and the salary.
            Me.day = 180;
            Me.workExistence = 0;
            // 100 % of the trainee's 80, and a 65 % chance (the seed's roll is below).
            Me.workExperience = 80;
            Me.workPerformance = 80;
            Me.salary = 4350;
            Me.penalty = 150;
            // Quietly, as the day's action changes it: the end of day shows the new icon's notice.
            Me.Set("mood", 61);
            // Listing the save directory first lets the day's upload be found as the single new
            // file; it still holds day 180, the day before the turn.
            string[] before = Directory.GetFiles(SaveDir);
            // Seed 1 makes the assessment roll land below the 65 % chance, so the review incident
            // is the promotion.
            UnityEngine.Random.InitState(1);
            Run("click OfficeSocial");
            Assert.Contains("incident!", Run("look"));
            Run("click OnClick");
            Assert.Contains("Title: 工作評核：升職", Run("look"));
            Run("click 0/Button");
            string shown = Run("click OnResultConfirmed");

            Assert.Contains(Shown("expenseRent", 1200.ToString("N1")), shown);
            Assert.Contains(Shown("monthlySalary"), shown);
            Assert.Contains(Shown("mood3"), shown);
            // The day's action added a daily salary of 150.
            Assert.Equal(5000 - 1200 + 4500 - 150, Me.cash);
            Assert.Equal(0, Me.salary);
            Assert.Contains("place: 公司   day: 第 2 年 3 月 1 日 (一)   title: 初級職員", Run("look"));
            string upload = Directory.GetFiles(SaveDir).Except(before).Single();
            Assert.Equal("180", SimpleJSON.JSON.Parse(File.ReadAllText(upload))["day"].Value);
        }

        [Fact]
        public void HomeRestsAndEntertainsOnceAWeekAfterARewardedAd()
        {
            NewGame();
            ToSaturday();
            Me.health = 100;
            int fitness = Me.fitness;
            Run("click HomeRest");
            // HomeRest takes Saturday (day 4) to day 5 and changes fitness by its own amount,
            // minus 1.
            Assert.Equal(fitness + Me.fitnessHomeRest - 1, Me.fitness);
            Assert.True(Me.health > 100);
            Assert.Equal(5, Me.day);

            Run("click OpenHomeHea");
            Assert.Contains("ent01: 看電影 | 睇場戲放鬆一下。", Run("look"));
            int mood = Me.mood;
            // The first entertainment of the week plays the rewarded video and then adds 15 mood.
            string shown = Run("click ent01/Button");
            Assert.Contains("ad: rewardedVideo", shown);
            Assert.Contains(Shown("ent01"), shown);
            Assert.Equal(mood + 15, Me.mood);
            // A second entertainment in the same week is refused before any ad and leaves the mood
            // as it was.
            shown = Run("click ent02/Button");
            Assert.Contains(Shown("homeEntertainmentSameWeek"), shown);
            Assert.DoesNotContain("ad:", shown);
            Assert.Equal(mood + 15, Me.mood);
        }

        [Fact]
        public void FieldExploresADistrictsStoryUnlessLockedOrTired()
        {
            NewGame();
            ToSaturday();
            // One of hk01's two stories explored already.
            Me.Set("stories.hk01a.pool", "hk01");
            Me.Set("stories.hk01a.closed", 1);
            Me.Set("stories.hk01a.isForExplore", "True");
            Run("click GoField");
            Assert.Contains("buttons: hk01  hk02  hk03 (greyed)", Run("look"));
            Run("click hk03");
            // hk03 is greyed for too little exposure, yet it can still be selected; only the
            // explore tap is refused.
            Assert.Contains(Shown("insufficientExposure"), Run("click OnExploreClick"));
            Run("click hk01");
            Assert.Contains("Percent: 50%", Run("look"));
            Me.energy = 9;
            Assert.Contains(Shown("insufficientEnergy"), Run("click OnExploreClick"));

            Me.energy = 90;
            Run("click OnExploreClick");
            // Exploring costs 10 energy (90 to 80), and the story it draws comes from the hk01
            // pool or the hk00 pool.
            Assert.Equal(80, Me.energy);
            Assert.Contains(Me.Get<string>("stories." + Me.lastStoryId + ".pool"), new[] { "hk01", "hk00" });
            Run("click OnClick");
            // The second option of each of these stories needs no battle.
            Run("click 1/Button");
            Run("click OnResultConfirmed");
            Assert.Contains("place: 家中   day: 第 1 年 9 月 5 日 (日)", Run("look"));
        }
    }
}
