using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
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

        public static string Run(string command)
        {
            return Program.Run(command);
        }
    }
}
