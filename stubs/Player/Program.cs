// Stand-in for the Unity player: the program's start. Loads the boot scene, runs frames, takes device input and console commands from stdin, prints the log.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace Player {

    static class Program {
        static readonly BlockingCollection<string> _lines = new BlockingCollection<string>();
        static volatile bool _stdinClosed;

        static int Main(string[] args) {
            string dataDir = null;
            bool fast = false;
            int frameLimit = -1;
            string firstScene = Scenes.First;
            for (int i = 0; i < args.Length; i++) {
                switch (args[i]) {
                    case "--data": dataDir = args[++i]; break;
                    case "--fast": fast = true; break;
                    case "--scene": firstScene = args[++i]; break;
                    case "--locale": PlayerHost.DeviceLocale = args[++i]; break;
                    case "--frames": frameLimit = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                    case "--screen": {
                        string[] wh = args[++i].Split('x');
                        PlayerHost.SetScreenSize(int.Parse(wh[0]), int.Parse(wh[1]));
                        break;
                    }
                    default:
                        Console.Error.WriteLine("usage: Player [--data <dir>] [--fast] [--frames N] [--screen WxH] [--locale ll_CC] [--scene <first scene>]");
                        return 2;
                }
            }

            LoadGameAssembly();
            if (dataDir != null) PlayerHost.PersistentDataPath = dataDir;
            PlayerHost.BuildScenes = Scenes.BuildOrder();
            PlayerHost.SceneLoader = Scenes.Load;
            PlayerHost.SceneExists = Scenes.Exists;
            Console.WriteLine("[Player] data folder " + PlayerHost.PersistentDataPath);
            Console.WriteLine("[Player] streaming assets " + PlayerHost.StreamingAssetsPath);

            // The game server stand-in on a free loopback port; ServicesConfig reads its address from GAME_SERVER_URL.
            using GameServer server = GameServer.Start(Path.Combine(PlayerHost.PersistentDataPath, "server"));
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.BaseUrl);
            // Other players already on the server: the local Facebook graph's friends and their progress.
            server.Seed(Path.Combine(PlayerHost.StreamingAssetsPath, "Stubs", "game_server.json"));
            Console.WriteLine("[Player] game server " + server.BaseUrl);

            Thread reader = new Thread(ReadStdin) { IsBackground = true, Name = "stdin" };
            reader.Start();

            Commands commands = new Commands();
            Stopwatch clock = Stopwatch.StartNew();
            long framesRun = 0;
            PlayerHost.LoadScene(firstScene);
            while (true) {
                if (PlayerHost.QuitRequested) break;
                if (frameLimit >= 0 && framesRun >= frameLimit) break;
                if (framesRun > 0 && !commands.Busy) {
                    // Commands run between frames; one that needs frames keeps the others waiting.
                    string line;
                    while (!commands.Busy && _lines.TryTake(out line)) commands.Execute(line);
                    if (!commands.Busy && _stdinClosed && _lines.Count == 0 && frameLimit < 0) break;
                    if (PlayerHost.QuitRequested) break;
                }
                // Without real-time pacing the network answers between two frames, as it would look at full speed.
                while (fast && PlayerHost.PendingNetwork > 0) Thread.Sleep(1);
                commands.BeforeFrame();
                PlayerHost.RunFrame();
                framesRun++;
                if (!fast) {
                    long due = (long)(framesRun * 1000.0 / 60.0);
                    long wait = due - clock.ElapsedMilliseconds;
                    if (wait > 0) Thread.Sleep((int)wait);
                }
            }
            PlayerHost.SendApplicationQuit();
            Console.WriteLine("[Player] quit after " + framesRun + " frames (game time " + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + " s)");
            Console.Out.Flush();
            return 0;
        }

        static void ReadStdin() {
            try {
                string line;
                while ((line = Console.In.ReadLine()) != null) _lines.Add(line);
            } catch (IOException) {
            }
            _stdinClosed = true;
        }

        // The game's classes are found by name at run time, so the game assembly must be loaded first.
        static void LoadGameAssembly() {
            try {
                Assembly.Load("Game");
            } catch (Exception e) {
                Console.WriteLine("[Player] game assembly not loaded: " + e.Message);
            }
        }
    }
}
