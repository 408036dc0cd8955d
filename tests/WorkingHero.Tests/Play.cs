using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
using WorkingHero.Controller;
using WorkingHero.Data;
using WorkingHero.Start;

namespace WorkingHero.Tests
{
    /// <summary>
    /// Plays the game the way ./play does: stubs/Server on loopback behind http_proxy, the scene
    /// built by the start, and the player's typed commands.
    /// </summary>
    internal static class Play
    {
        public static string ServerUrl;
        public static string SaveDir;

        [ModuleInitializer]
        internal static void StartServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            ServerUrl = "http://127.0.0.1:" + port;
            SaveDir = Path.Combine(Path.GetTempPath(), "wh-saves-" + Path.GetRandomFileName());
            Environment.SetEnvironmentVariable("STUB_PORT", port.ToString());
            Environment.SetEnvironmentVariable("SAVE_DIR", SaveDir);
            new Thread(() => StubServer.Program.Main().GetAwaiter().GetResult()) { IsBackground = true }.Start();
            // The game's fixed time-service address reaches the server through the proxy.
            HttpClient.DefaultProxy = new WebProxy(ServerUrl);
            for (int i = 0; i < 100 && !Directory.Exists(SaveDir); i++)
                Thread.Sleep(50);
        }

        /// <summary>
        /// A fresh engine and PlayerPrefs file, the scene as the start builds it, the menu.
        /// </summary>
        public static string Boot(int seed = 1)
        {
            Host.Reset();
            PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "wh-prefs-" + Path.GetRandomFileName() + ".json");
            UnityEngine.Random.InitState(seed);
            return Program.Boot(ServerUrl + "/save");
        }

        /// <summary>
        /// Boots, starts a new game and taps through the opening to the first office day.
        /// </summary>
        public static string NewGame(int seed = 1)
        {
            Boot(seed);
            string shown = Run("click StartGame");
            while (Program.FindButton("ChangeOpeningSlide") != null)
                shown += Run("click ChangeOpeningSlide");
            return shown;
        }

        internal static GameController Game => Program.Scene.Game;
        internal static BattleController Battle => Program.Scene.Battle;
        internal static Player Me => Program.Scene.Game.player;
        internal static string SaveKey => "save_" + SystemInfo.deviceUniqueIdentifier;

        /// <summary>The line that the console prints for the notice of that id.</summary>
        internal static string Shown(string id, string value1 = null)
        {
            string text = GameController.notices.GetNoticeById(id).text;
            return "notice: " + (value1 == null ? text : text.Replace("&value1&", value1));
        }

        /// <summary>Skips to the coming Friday (day 3, 10, 17 …) and ends it: Saturday at home.</summary>
        internal static void ToSaturday()
        {
            Me.day += (10 - Me.day % 7) % 7;
            Me.workExistence = 0;
            Run(Game.objHome.activeSelf ? "click HomeRest" : "click OfficeHea");
        }

        public static string Run(string command)
        {
            return Program.Run(command);
        }
    }
}
