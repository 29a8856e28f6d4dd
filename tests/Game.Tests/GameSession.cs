using System;
using System.IO;
using System.Threading;
using Player;
using UnityEngine;
using Xunit;

/// <summary>
/// The game as the player starts it, in this process: a clean engine, a fresh data folder, the game
/// server stand-in, the player's scene table. Frames run without pacing; the network answers between
/// frames as in the fast player.
/// </summary>
public sealed class GameSession : IDisposable {
    readonly Commands _commands = new Commands();
    readonly StringWriter _log = new StringWriter();
    readonly TextWriter _syncLog;
    readonly TextWriter _console = Console.Out;
    public readonly GameServer Server;
    public readonly string DataPath;

    // The player finds the game's classes among the loaded assemblies, as the player program loads it;
    // the checkout is found from this file when the tests run from a build folder outside it.
    static GameSession() {
        System.Reflection.Assembly.Load("Game");
        if (!File.Exists(Path.Combine(PlayerHost.RepoRoot, "Game.slnx"))) PlayerHost.RepoRoot = CheckoutRoot();
    }

    static string CheckoutRoot([System.Runtime.CompilerServices.CallerFilePath] string file = "") {
        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", ".."));
    }

    public GameSession(string dataPath = null) {
        PlayerHost.Reset();
        ClearQuittingFlags();
        DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N").Substring(0, 12));
        PlayerHost.PersistentDataPath = DataPath;
        Server = GameServer.Start(Path.Combine(DataPath, "server"));
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", Server.BaseUrl);
        Server.Seed(Path.Combine(PlayerHost.StreamingAssetsPath, "Stubs", "game_server.json"));
        // A new run, as a new process: the Facebook stand-in's sign-in lives on only in the data folder's session (restored at FB.Init).
        typeof(FB).GetField("_loggedIn", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        PlayerHost.BuildScenes = Scenes.BuildOrder();
        PlayerHost.SceneLoader = Scenes.Load;
        PlayerHost.SceneExists = Scenes.Exists;
        // The server stand-in logs from its own thread: every write and read of the log takes the writer's lock.
        _syncLog = TextWriter.Synchronized(_log);
        Console.SetOut(_syncLog);
    }

    // The device's process ends after OnApplicationQuit; here the next run shares the statics, so the
    // self-instantiating singletons' "application is quitting" flags of the last run are cleared.
    static void ClearQuittingFlags() {
        foreach (Type type in typeof(SelfInstantiatingSingletonBehaviour<>).Assembly.GetTypes()) {
            Type baseType = type.IsGenericTypeDefinition ? null : type.BaseType;
            while (baseType != null && !(baseType.IsGenericType && baseType.GetGenericTypeDefinition() == typeof(SelfInstantiatingSingletonBehaviour<>))) baseType = baseType.BaseType;
            if (baseType != null) baseType.GetField("_quitting", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        }
        var statics = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
        // A run that ended in the middle of a scene load leaves the load analytics waiting for its end.
        typeof(LoadingAnalyticsHelper).GetField("_fromScene", statics).SetValue(null, string.Empty);
        typeof(LoadingAnalyticsHelper).GetField("_toScene", statics).SetValue(null, string.Empty);
        // The bootstrap hooks the load analytics into the scene loader once per process; left in place,
        // every earlier run's hooks fire again on each scene load (one more queued load event per run).
        typeof(SceneLoader).GetField("_onLoadStart", statics).SetValue(null, null);
        typeof(SceneLoader).GetField("_onLoadEnd", statics).SetValue(null, null);
    }

    /// <summary>Everything the game and the stand-ins logged so far.</summary>
    public string Log { get { lock (_syncLog) return _log.ToString(); } }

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

    /// <summary>What MapLevelNode.PlayLevel does with the level the popup hands it: the Game scene loads it.</summary>
    public static void LoadLevel(string id) {
        LevelDescription level = (LevelDescription)LevelDescriptionUtils.ConstructCorrectLevelDescription(id);
        PlayerData.Instance.LevelLoaded(id);
        MapProgressController.Instance.CurrentLevelID = id;
        SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance.DownloadAndLoadScene("Game", new MenuToGameExchangeData(level), true, () => { });
    }

    /// <summary>A new session booted to the main menu on the portrait phone the game locks to (720 x 1280).</summary>
    public static GameSession BootPortrait() {
        GameSession game = new GameSession();
        PlayerHost.SetScreenSize(720, 1280);
        game.Start();
        Assert.True(game.RunUntil(() => Application.loadedLevelName == "MainMenu"), game.Log);
        return game;
    }

    /// <summary>LoadLevel with the level's tutorials seen (TutorialTests run them), then frames until the board is built and takes input, nothing animating.</summary>
    public void PlayLevel(string id) {
        foreach (TutorialData.TutorialDataTrigger trigger in TutorialData.TriggerValues) TutorialManager.Instance.SetTutorialComplete(id, trigger);
        LoadLevel(id);
        Match3Controller m3 = null;
        Assert.True(RunUntil(() => (m3 = Match3Controller.Instance) != null && m3.GameView != null && m3.GameView.BoardView.GetGemViewAtGridPosition(new CommonTypes.Vector2Int(0, 0)) != null
            && GameTouchManager.Instance.IsHandlingTouches && !m3.IsAnimatingBoard), Log);
    }

    /// <summary>A portrait session playing the level.</summary>
    public static GameSession StartLevel(string id) {
        GameSession game = BootPortrait();
        game.PlayLevel(id);
        return game;
    }

    /// <summary>A screen pixel inside the board cell, found through the board's own screen-to-cell conversion.</summary>
    public static Vector2 ScreenOf(CommonTypes.Vector2Int cell) {
        for (int y = 0; y < Screen.height; y += 8)
            for (int x = 0; x < Screen.width; x += 8)
                if (Match3Controller.Instance.GameView.BoardView.GetModelPositionFromScreenPosition(new Vector3(x, y, 0)).Equals(cell)) return new Vector2(x + 24, y + 24);
        throw new Exception("no pixel shows cell " + cell);
    }

    /// <summary>
    /// The game's singletons as in a new process (the next run of the player): the static fields of
    /// the game's generic singleton bases, closed over each game type, go back to their defaults
    /// and their static lists of waiting actions are emptied.
    /// </summary>
    public static void ResetGameSingletons() {
        System.Reflection.Assembly game = System.Reflection.Assembly.Load("Game");
        var flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
        var done = new System.Collections.Generic.HashSet<Type>();
        foreach (Type t in game.GetTypes()) {
            for (Type b = t.BaseType; b != null; b = b.BaseType) {
                if (!b.IsGenericType || b.ContainsGenericParameters || b.Assembly != game || !done.Add(b)) continue;
                foreach (System.Reflection.FieldInfo f in b.GetFields(flags)) {
                    if (f.IsLiteral) continue;
                    if (!f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                    else if (f.GetValue(null) is System.Collections.IList list) list.Clear();
                }
            }
        }
    }

    public void Dispose() {
        PlayerHost.SendApplicationQuit();
        PlayerHost.Reset();
        Console.SetOut(_console);
        Server.Dispose();
    }
}
