using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using SimpleJSON;
using UnityEngine;
using WorkingHero.Controller;
using WorkingHero.Start;
using Xunit;
using static WorkingHero.Tests.JobsDay;
using static WorkingHero.Tests.Play;

namespace WorkingHero.Tests
{
    /// <summary>
    /// Jobs 21-26 of JOBS.md (icons and bars, the instruction, Escape, energy over time, ads,
    /// endings), played through the scene that the start builds with the player's typed commands.
    /// </summary>
    public class JobsScreen : IDisposable
    {
        static int Now => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>No handler failed in the game loop while the test played.</summary>
        public void Dispose()
        {
            Assert.Empty(Host.Exceptions);
        }

        /// <summary>Runs the commands with the network gone: nothing listens where the proxy points.</summary>
        static string Offline(Func<string> play, string proxyTo = "http://127.0.0.1:1")
        {
            var proxy = (WebProxy)HttpClient.DefaultProxy;
            Uri server = proxy.Address;
            proxy.Address = new Uri(proxyTo);
            try
            {
                return play();
            }
            finally
            {
                proxy.Address = server;
            }
        }

        /// <summary>Runs the commands with every request answered by a page that is not XML.</summary>
        static string ErrorPages(Func<string> play)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (TcpClient client = listener.AcceptTcpClient())
                        using (NetworkStream stream = client.GetStream())
                        {
                            stream.Read(new byte[8192]);
                            stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 12\r\nConnection: close\r\n\r\nService busy"));
                        }
                }
                // Stop ends the wait with a SocketException, or the next wait after it with an
                // InvalidOperationException.
                catch (SocketException)
                {
                }
                catch (InvalidOperationException)
                {
                }
            }) { IsBackground = true }.Start();
            try
            {
                return Offline(play, "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void StatusIconsTellTheLevelOfTheirStatAndTheBarTheValues()
        {
            // player.json: performance 40, experience 0 of 80, relation 50, mood 70, fitness 50, existence 30.
            NewGame();
            Assert.Contains(Shown("workPerformance3"), Run("click DisplayWorkPerformance"));
            Assert.Contains(Shown("workExperience1", "0/80"), Run("click DisplayWorkExperience"));
            Assert.Contains(Shown("workRelation3"), Run("click DisplayWorkRelation"));
            Assert.Contains(Shown("mood4"), Run("click DisplayMood"));
            Assert.Contains(Shown("fitness3"), Run("click DisplayFitness"));
            Assert.Contains(Shown("workExistence2"), Run("click DisplayExistence"));
            Me.health = 100;
            Me.energy = 40;
            Assert.Contains("notice: 血氣 (100/350)  精神 (40/100)", Run("click DisplayBarValues"));
        }

        [Fact]
        public void InstructionTogglesWithThePageOfThePlace()
        {
            NewGame();
            Run("click OpenInstruction");
            Assert.Contains("instruction: teaching01", Run("look"));
            Run("click OpenInstruction");
            Assert.DoesNotContain("instruction:", Run("look"));
            ToSaturday();
            Run("click OpenInstruction");
            Assert.Contains("instruction: teaching02", Run("look"));
            Run("click OpenInstruction");
            Game.GoBattle("11010");
            Host.RunUntilIdle();
            Run("click OpenInstruction");
            Assert.Contains("instruction: teaching04", Run("look"));
            Run("click OpenInstruction");
            Assert.DoesNotContain("instruction:", Run("look"));
        }

        [Fact]
        public void EscapeClosesAPopupElseAsksThenQuits()
        {
            NewGame();
            Run("click OpenStatus");
            Assert.Contains("popup: Status", Run("look"));
            Run("key escape");
            Assert.DoesNotContain("popup:", Run("look"));

            // An incident is not closed: Escape asks instead.
            NextIncident("inc03");
            Run("click OfficeSocial");
            Run("click OnClick");
            Assert.Contains(Shown("quit"), Run("key escape"));
            Assert.Contains("popup: Incident", Run("look"));
            Assert.False(Host.QuitRequested);
            Run("key escape;key escape");
            Assert.True(Host.QuitRequested);
        }

        [Fact]
        public void EnergyRecoversWithPlayTimeAndWithTimeAwayOnStartAndOnFocus()
        {
            Boot();
            // 600 s away: five steps of 120 s, 5 energy each.
            PlayerPrefs.SetInt("energy", 0);
            PlayerPrefs.SetInt("server_time", Now - 600);
            Run("click StartGame");
            Assert.Equal(25, Me.energy);
            // One step of play time.
            Run("wait 120");
            Assert.Equal(30, Me.energy);

            // 1200 s away: ten steps.
            Run("focus off");
            PlayerPrefs.SetInt("server_time", Now - 1200);
            Run("focus on");
            Assert.Equal(80, Me.energy);
        }

        /// <summary>The drawn ad day, which GameController keeps to itself.</summary>
        static int AdDay => (int)typeof(GameController).GetField("playAdDay", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);

        /// <summary>Ends the day before the drawn ad day with the place's simple action.</summary>
        static string EndDayBeforeAdDay()
        {
            Me.day = AdDay - 1;
            Me.workExistence = 0;
            return Run("click " + (Game.objHome.activeSelf ? "HomeRest" : "OfficeHea"));
        }

        [Fact]
        public void AdDayShowsAnInterstitialOrSaysThereIsNoNetwork()
        {
            NewGame();
            Assert.Contains("ad: video", EndDayBeforeAdDay());

            string shown = Offline(EndDayBeforeAdDay);
            Assert.Contains(Shown("noNetwork"), shown);
            Assert.DoesNotContain("ad:", shown);
            Assert.Contains(Shown("noNetwork"), ErrorPages(EndDayBeforeAdDay));

            // An ad day forced home shows its ad on the next day.
            Me.daysForceHome = 1;
            Assert.DoesNotContain("ad:", EndDayBeforeAdDay());
            Assert.Contains("ad: video", Run("click HomeRest"));
        }

        /// <summary>A new game whose first day ends in ending02 (mood 0).</summary>
        static void PlayToTheEnding()
        {
            NewGame();
            Me.workExistence = 0;
            Me.mood = 1;
            Run("click OfficeHea");
        }

        [Fact]
        public void EndingPlaysThenTheFinaleArchivesUploadsAndReturnsToTheMenu()
        {
            PlayToTheEnding();
            Assert.Contains("ending: ending02", Run("look"));
            Run("click ShowFinale");
            Assert.Contains("finale", Run("look"));
            string[] before = Directory.GetFiles(SaveDir);
            Run("click ExitToMainMenu");

            Assert.StartsWith("menu", Run("look"));
            Assert.False(PlayerPrefs.HasKey(SaveKey));
            string archive = PlayerPrefs.GetString(SaveKey + "_00");
            Assert.Equal("0", JSON.Parse(archive)["mood"].Value);
            string upload = Directory.GetFiles(SaveDir).Except(before).Single();
            Assert.Equal(archive, File.ReadAllText(upload));
        }

        [Fact]
        public void ArchiveWhoseUploadFailedIsUploadedOnTheNextStart()
        {
            PlayToTheEnding();
            Run("click ShowFinale");
            string[] before = Directory.GetFiles(SaveDir);
            Offline(() => Run("click ExitToMainMenu"));
            Assert.Empty(Directory.GetFiles(SaveDir).Except(before));

            Restart();
            Run("click StartGame");
            string upload = Directory.GetFiles(SaveDir).Except(before).Single();
            Assert.Equal(PlayerPrefs.GetString(SaveKey + "_00"), File.ReadAllText(upload));
        }
    }
}
