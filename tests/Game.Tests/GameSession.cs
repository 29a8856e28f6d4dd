using System;
using System.IO;
using System.Threading;
using Player;
using UnityEngine;

/// <summary>
/// The game as the player starts it, in this process: a clean engine, a fresh data folder, the game
/// server stand-in, the player's scene table. Frames run without pacing; the network answers between
/// frames as in the fast player.
/// </summary>
public sealed class GameSession : IDisposable {
    readonly Commands _commands = new Commands();
    readonly StringWriter _log = new StringWriter();
    readonly TextWriter _console = Console.Out;
    public readonly GameServer Server;
    public readonly string DataPath;

    public GameSession(string dataPath = null) {
        PlayerHost.Reset();
        DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N").Substring(0, 12));
        PlayerHost.PersistentDataPath = DataPath;
        Server = GameServer.Start(Path.Combine(DataPath, "server"));
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", Server.BaseUrl);
        PlayerHost.BuildScenes = Scenes.BuildOrder();
        PlayerHost.SceneLoader = Scenes.Load;
        PlayerHost.SceneExists = Scenes.Exists;
        Console.SetOut(_log);
    }

    /// <summary>Everything the game and the stand-ins logged so far.</summary>
    public string Log { get { return _log.ToString(); } }

    public void Start(string scene = "Bootstrap") { PlayerHost.LoadScene(scene); }

    public void Frame() {
        while (PlayerHost.PendingNetwork > 0) Thread.Sleep(1);
        _commands.BeforeFrame();
        PlayerHost.RunFrame();
    }

    /// <summary>Runs frames until the condition holds; false if it still fails after that much game time.</summary>
    public bool RunUntil(Func<bool> condition, float seconds = 60f) {
        int frames = (int)(seconds / PlayerHost.FrameStep);
        for (int i = 0; i < frames; i++) {
            if (condition()) return true;
            Frame();
        }
        return condition();
    }

    /// <summary>A line of the player's stdin (click, touch, drag, key, wait, or a console command), run to its end.</summary>
    public void Do(string line) {
        _commands.Execute(line);
        while (_commands.Busy) Frame();
    }

    public void Dispose() {
        PlayerHost.SendApplicationQuit();
        PlayerHost.Reset();
        Console.SetOut(_console);
        Server.Dispose();
    }
}
