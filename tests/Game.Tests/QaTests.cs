using System;
using System.Collections.Generic;
using CommonTypes;
using Match3;
using Recording;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

public class QaTests {
    static void Boot(GameSession game, string scene = "Bootstrap") {
        game.Start(scene);
        Assert.True(game.RunUntil(() => Application.loadedLevelName == "MainMenu" && PlayerData.Instance != null), game.Log);
    }

    [Fact]
    public void ConsoleLineReachesItsCommand() {
        using (var game = new GameSession()) {
            try {
                Boot(game);
                game.Do("SetHoursOffset 5");
                Assert.Equal(TimeSpan.FromHours(5), TimeManager.Offset);
                Assert.InRange((TimeManager.Now - DateTime.Now).TotalHours, 4.9, 5.1);
                // A property command: VersionNumber registers its watermark switch (off at start).
                Assert.True(VersionNumber.Instance.DisableWatermark);
                game.Do("disableversionnumber false");
                Assert.False(VersionNumber.Instance.DisableWatermark);
                // Wrong arguments and unknown names run nothing.
                game.Do("SetHoursOffset five");
                game.Do("SetHoursOffset 1 2");
                Assert.Equal(TimeSpan.FromHours(5), TimeManager.Offset);
                game.Do("NoSuchCommand");
                Assert.Contains("Unknown command: NoSuchCommand", game.Log);
            } finally {
                TimeManager.Offset = TimeSpan.Zero;
            }
        }
    }

    [Fact]
    public void ShowServiceRequestsOpensTheDebuggerWithTheBootsRequestsAndTheirStates() {
        using (GameSession game = GameSession.BootPortrait()) {
            game.Do("ShowServiceRequests");
            game.Do("wait 1");
            InGameServiceRequestDebugger debugger = InGameServiceRequestDebugger.Instance;
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // Open, and its window placed by its OnGUI.
            Assert.True(debugger.Enabled);
            Assert.NotNull(typeof(InGameServiceRequestDebugger).GetField("_position", flags).GetValue(debugger));
            var requests = new List<string>();
            foreach (object r in ((System.Collections.IDictionary)typeof(InGameServiceRequestDebugger).GetField("_serviceRequestState", flags).GetValue(debugger)).Values)
                requests.Add(r.GetType().GetField("_State").GetValue(r) + " " + ((BaseServiceRequest)r.GetType().GetField("_ServiceRequest").GetValue(r)).Uri);
            Assert.Contains("SUCCESS version/android/1.0.0/supported", requests);
        }
    }

    // One message of the debug output protocol: "Type\r\nHeader: value\r\n...\r\n\r\n<body>\r\n".
    static void Send(NetworkStream s, string type, string body) {
        byte[] b = Encoding.ASCII.GetBytes(body);
        byte[] head = Encoding.ASCII.GetBytes(type + "\r\nContent-Length: " + b.Length + "\r\n\r\n");
        s.Write(head, 0, head.Length); s.Write(b, 0, b.Length); s.Write(new byte[] { 13, 10 }, 0, 2);
    }

    static void Receive(NetworkStream s, ConcurrentQueue<string> into) {
        var r = new BinaryReader(s, Encoding.ASCII);
        Func<string> line = () => { var sb = new StringBuilder(); char c; while ((c = r.ReadChar()) != '\n') if (c != '\r') sb.Append(c); return sb.ToString(); };
        try {
            while (true) {
                string type = line(), h; int length = 0;
                while ((h = line()) != "") if (h.StartsWith("Content-Length:")) length = int.Parse(h.Substring(15).Trim());
                string body = Encoding.ASCII.GetString(r.ReadBytes(length));
                line();
                into.Enqueue(type + " " + body);
            }
        } catch (IOException) { } catch (ObjectDisposedException) { }
    }

    [Fact]
    public void DebugOutputServerStreamsTheLogAndRunsRemoteCommands() {
        using (var game = new GameSession()) {
            // The QA runner scenes load the server (port 1234 on loopback) once the game has booted.
            Boot(game, "SmokeTestRunner");
            Assert.True(game.RunUntil(() => DebugOutputServer.IsReady), game.Log);
            var received = new ConcurrentQueue<string>();
            Func<string, bool> got = text => { foreach (string m in received) if (m.Contains(text)) return true; return false; };
            try {
                using (var client = new TcpClient("127.0.0.1", 1234)) {
                    NetworkStream stream = client.GetStream();
                    new Thread(() => Receive(stream, received)) { IsBackground = true }.Start();
                    Assert.True(game.RunUntil(() => DebugOutputServer.Instance.ConnectionCount == 1));
                    UnityEngine.Debug.LogWarning("qa marker line");
                    Assert.True(game.RunUntil(() => got("qa marker line")), string.Join("\n", received));
                    Assert.True(got("Console {\"message\":\"qa marker line\""));
                    Assert.True(got("\"logType\":\"Warning\""));
                    Send(stream, "Command", "SetHoursOffset 3");
                    Send(stream, "Ping", "");
                    Send(stream, "Shutdown", "");
                    Assert.True(game.RunUntil(() => got("Error ")), string.Join("\n", received));
                    Assert.True(got("CommandResult SetHoursOffset: done"));
                    Assert.True(got("Pong "));
                    Assert.True(got("Error Unknown message type 'Shutdown'"));
                    Assert.Equal(TimeSpan.FromHours(3), TimeManager.Offset);
                }
                // A closed client is dropped from the server's connections.
                Assert.True(game.RunUntil(() => { DebugOutputServer.Instance.SendPing(); return DebugOutputServer.Instance.ConnectionCount == 0; }));
            } finally {
                TimeManager.Offset = TimeSpan.Zero;
                UnityEngine.Object.DestroyImmediate(DebugOutputServer.Instance.gameObject);
            }
        }
    }
    // Plays (or replays) a level on the model alone; moves come from the board's possible matches
    // unless a recording component gives them. Returns how the game ended.
    static GameEndedEvent Play(ModelInterface model, RecordingGameComponent replay) {
        GameEndedEvent ended = null;
        IList<PossibleMatchInfo> matches = null;
        bool ready = false;
        model.EventHub.ModelChangedEventDelegate += e => {
            if (e is GameEndedEvent) ended = (GameEndedEvent)e;
            if (e is NewPossibleMatchesEvent) matches = ((NewPossibleMatchesEvent)e).PossibleMatches;
            if (e is BoardInitializedEvent || e is TurnCompleteEvent) ready = true;
            if (replay != null) replay.ModelChangedEventDelegate(e);
        };
        if (replay != null) replay.Start(model, null);
        model.ResolveBoard(); // as the game controller does once the board intro is over
        for (int frame = 0; frame < 20000 && ended == null; frame++) {
            model.Update(1f / 60f);
            if (replay != null) replay.Update(1f / 60f);
            else if (ended == null && ready && matches != null && matches.Count > 0) { // no move after the end, as the game stops touches
                PossibleMatchInfo m = matches[matches.Count / 2];
                model.SwapGem(m.MoveableGem.Position, m.MoveableGem.Position + BoardUtils.GetOffsetFromDirection(m.Direction));
                ready = false;
                matches = null;
            }
        }
        return ended;
    }

    [Fact]
    public void RecordingRoundTripsThroughPublisherAndParserAndReplaysToTheSameBoard() {
        using (var game = new GameSession()) {
            PlayerHost.SetScreenSize(720, 1280);
            Boot(game);
            var level = (LevelDescription)LevelDescriptionUtils.ConstructCorrectLevelDescription("001");
            var model = new ModelInterface(level, false, false, 4242);
            var start = new RecordedBoardState(model.GetClonedGameState().Board.BoardState);
            Assert.True(start.Equals(start.Clone())); // same contents, other lists
            GameEndedEvent played = Play(model, null);
            Assert.NotNull(played);
            Recording.Recording recording = model.GetClonedGameRecording();
            recording.SetEndCondition(played.WinningPlayer != null ? RecordingData.EndCondition.Win : RecordingData.EndCondition.Lose);
            int moves = recording.RecordedData.ActionDescriptions.Count;
            Assert.True(moves >= 5, "moves " + moves);

            // Written where QA pulls recordings to, and read back by the parser the replay scenes use.
            RecordingPublisher.SerializeAndWriteToPlaybackDirectory(recording);
            Assert.True(File.Exists(Path.Combine(game.DataPath, "Config/PulledRecordings/QA/Recording.m3r")));
            RecordingData parsed = new RecordingParser().ParseRecording("QA/Recording.m3r");
            Assert.Equal(4242, parsed.LevelSeed);
            Assert.Equal("001", parsed.LevelName);
            Assert.Equal(recording.RecordedData.LevelDescriptionHash, parsed.LevelDescriptionHash);
            Assert.Equal(recording.RecordedData.EndingCondition, parsed.EndingCondition);
            Assert.Equal(moves, parsed.ActionDescriptions.Count);
            for (int i = 0; i < moves; i++) {
                ActionBase a = recording.RecordedData.ActionDescriptions[i].AttemptedAction, b = parsed.ActionDescriptions[i].AttemptedAction;
                Assert.IsType<MovementAction>(b);
                Assert.Equal(new[] { a.FromX, a.FromY, a.ToX, a.ToY }, new[] { b.FromX, b.FromY, b.ToX, b.ToY });
            }

            // The replay feeds the parsed actions into a new game with the recorded seed.
            var replay = new RecordingGameComponent(parsed);
            var again = new ModelInterface(replay.LevelDescription, false, false, replay.GetSeed());
            GameEndedEvent replayed = Play(again, replay);
            Assert.True(replayed != null, "turn " + replay.CurrentTurn + " of " + moves);
            Assert.Equal(moves, replay.CurrentTurn);
            Assert.Equal(played.Failure, replayed.Failure);
            Assert.Equal(played.WinningPlayer == null, replayed.WinningPlayer == null);
            // Same final board, checked field by field by the game's board-state validator.
            var expected = new RecordingData();
            expected.ActionDescriptions.Add(new ActionDescription { RecordedBoardState = new RecordedBoardState(model.GetClonedGameState().Board.BoardState) });
            var validator = new BoardStateValidator(expected);
            Assert.True(validator.ValidateBoardState(new RecordedBoardState(again.GetClonedGameState().Board.BoardState), 0));
            Assert.False(validator.ValidateBoardState(start, 0));

            // The QA replay scene takes the pulled recording (its level hash matches this level data) into the game scene.
            Application.LoadLevel("QAReplayLauncher");
            Assert.True(game.RunUntil(() => Application.loadedLevelName == "Game" && Match3Controller.Instance != null && Match3Controller.Instance.ModelInterface != null), game.Log);
            // The board is compared once the model's end of game reaches the main thread: the model thread has then
            // played every recorded move, and the win's own board effects (GoBananas) wait for the view to reach the
            // end. (Not inside the handler: it runs under the model's frame lock, which the model thread waits for.)
            bool ended = false;
            Match3Controller.Instance.ModelInterface.EventHub.ModelChangedEventDelegate += e => ended |= e is GameEndedEvent;
            var sent = (MenuToGameExchangeData)SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance.LastLoadedSceneChangeData;
            Assert.True(sent.RecordingGameComponent.ShouldSimulateSwapTime);
            Assert.Equal(moves, sent.RecordingGameComponent.RecordedData.ActionDescriptions.Count);
            Assert.Equal("001", sent.LevelDescription.UniqueLevelName);
            // There the recorded moves play out on the board to the recorded end, to the same board
            Assert.True(game.RunUntil(() => ended, 300), game.Log);
            Assert.Equal(moves, sent.RecordingGameComponent.CurrentTurn);
            Assert.True(validator.ValidateBoardState(new RecordedBoardState(Match3Controller.Instance.ModelInterface.GetClonedGameState().Board.BoardState), 0));
            // and the same result: this recording is a win, so the results window follows.
            Assert.NotNull(played.WinningPlayer);
            Assert.True(game.RunUntil(() => UIWindow<LevelResultsUI>.IsUIWindowOpen(), 60), game.Log);
        }
    }
    // The score and turns left of the Game scene's model once its results window is open, and its board as a recording holds it.
    static string Result(GameSession game, out RecordedBoardState board) {
        Assert.True(game.RunUntil(() => UIWindow<LevelResultsUI>.IsUIWindowOpen(), 120), game.Log);
        Game g = Match3Controller.Instance.ModelInterface.GetClonedGameState();
        board = new RecordedBoardState(g.Board.BoardState);
        return g.Players[0].ScoreController.TotalScore + " " + Match3Controller.Instance.ModelInterface.LevelTurnsRemaining;
    }

    [Fact]
    public void ALevelWonByDragsUploadsItsRecordingAndTheQaReplayReachesTheSameResult() {
        using (GameSession game = GameSession.BootPortrait()) {
            game.Do("click _FacebookButton");
            Assert.True(game.RunUntil(() => LoginManager.Instance.IsLoggedIn, 30), game.Log);
            game.PlayLevel("001");
            Match3Controller m3 = Match3Controller.Instance;
            LevelJobTests.PlayToTheEnd(game, m => 0);
            string played = Result(game, out RecordedBoardState board);
            var expected = new RecordingData();
            expected.ActionDescriptions.Add(new ActionDescription { RecordedBoardState = board });
            // The game uploaded the recording; QA pulls it to the replay's folder.
            string server = Path.Combine(game.DataPath, "server", "data.json");
            Assert.True(game.RunUntil(() => File.Exists(server) && File.ReadAllText(server).Contains("jsonBlob"), 20), game.Log);
            var uploaded = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(server))["Recordings"].AsObject();
            Assert.Single(uploaded);
            foreach (var r in uploaded) {
                Directory.CreateDirectory(Path.Combine(game.DataPath, "Config/PulledRecordings/QA"));
                File.WriteAllText(Path.Combine(game.DataPath, "Config/PulledRecordings/QA/Recording.m3r"), (string)r.Value["jsonBlob"]);
            }
            Application.LoadLevel("QAReplayLauncher");
            Assert.True(game.RunUntil(() => Application.loadedLevelName == "Game" && Match3Controller.Instance != m3 && Match3Controller.Instance != null), game.Log);
            Assert.Equal(played, Result(game, out RecordedBoardState replayed));
            Assert.True(new BoardStateValidator(expected).ValidateBoardState(replayed, 0));
        }
    }

    [Fact]
    public void TheAnalyticsLauncherShowsARecordingItIsHandedInTheGameScene() {
        using (var game = new GameSession()) {
            PlayerHost.SetScreenSize(720, 1280);
            Boot(game);
            var level = (LevelDescription)LevelDescriptionUtils.ConstructCorrectLevelDescription("001");
            var model = new ModelInterface(level, false, false, 77);
            Assert.NotNull(Play(model, null));
            RecordingPublisher.SerializeAndWriteToPlaybackDirectory(model.GetClonedGameRecording());
            Application.LoadLevel("AnalyticsLauncher");
            game.RunUntil(() => false, 1);
            Assert.Equal("AnalyticsLauncher", Application.loadedLevelName); // it waits for the analytics tool
            UnityEngine.Object.FindObjectOfType<LevelEditor.AnalyticsLauncher>().ShowWith("QA/Recording.m3r", false);
            Assert.True(game.RunUntil(() => Application.loadedLevelName == "Game" && Match3Controller.Instance != null), game.Log);
            var sent = (MenuToGameExchangeData)SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance.LastLoadedSceneChangeData;
            Assert.False(sent.RecordingGameComponent.ShouldSimulateSwapTime);
            Assert.True(game.RunUntil(() => sent.RecordingGameComponent.CurrentTurn == sent.RecordingGameComponent.RecordedData.ActionDescriptions.Count, 120), game.Log);
        }
    }

    [Fact]
    public void AutomatedPlaybackPlaysALevelUnattendedToItsEnd() {
        using (var game = new GameSession()) {
            PlayerHost.SetScreenSize(720, 1280);
            Boot(game);
            bool serverReady = false, completed = false;
            DependableSingleton<DebugOutputServer>.Load(() => serverReady = true); // as the QA runners load it
            Assert.True(game.RunUntil(() => serverReady), game.Log);
            var level = (LevelDescription)LevelDescriptionUtils.ConstructCorrectLevelDescription("001");
            var auto = new AutomatedLevelPlaybackComponent { LevelCompleteAction = () => completed = true };
            SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance.DownloadAndLoadScene("Game", new MenuToGameExchangeData(level, auto), true, () => { });
            Assert.True(game.RunUntil(() => completed, 300), game.Log);
            Assert.True(Match3Controller.Instance.ModelInterface.IsGameEnding);
            Assert.True(Match3Controller.Instance.ModelInterface.GetClonedGameState().Players[0].ScoreController.TotalScore > 0);
        }
    }

    [Fact]
    public void TheBoostAnimationScenePreviewsTheChosenBoostsVisual() {
        using (var game = new GameSession()) {
            Boot(game);
            Application.LoadLevel("BoostAnimationTest");
            game.RunUntil(() => false, 0.5f);
            var scene = UnityEngine.Object.FindObjectOfType<BoostAnimationTest>();
            Assert.True(scene._VisualPrefabRoot.GetComponentInChildren<HammerBoostVisual>() != null, game.Log);
            scene._BoostType = BoostAnimationTest.BoostType.SHUFFLE; // as chosen in the inspector
            game.RunUntil(() => false, 0.5f);
            Assert.Null(scene._VisualPrefabRoot.GetComponentInChildren<HammerBoostVisual>());
            ReshuffleBoostVisual shuffle = scene._VisualPrefabRoot.GetComponentInChildren<ReshuffleBoostVisual>();
            Assert.NotNull(shuffle);
            game.Do("touch 360 640"); // a tap plays the shuffle's action
            Assert.True(shuffle.animation.IsPlaying("ReshuffleBoostAction"), game.Log);
        }
    }

    [Fact]
    public void TheCollectionUnlockAndDooberScenesRunAfterABoot() {
        using (var game = new GameSession()) {
            PlayerHost.SetScreenSize(720, 1280);
            Boot(game);
            // The unlock scene rescues Jeepers in the treehouse, whose close button then shows.
            Application.LoadLevel("MoshlingCollection_Startup");
            Assert.True(game.RunUntil(() => MoshlingUnlockRoot.Instance != null && MoshlingUnlockRoot.Instance.gameObject.activeSelf, 5), game.Log);
            Assert.Equal("Jeepers", MoshlingUnlockRoot.Instance.Moshling.DisplayName);
            Assert.True(game.RunUntil(() => MoshlingCollectionRoot.Instance._MoshlingTreehouseUI._CloseButton_Portrait.activeInHierarchy, 10), game.Log);
            Assert.DoesNotContain("EXCEPTION", game.Log);
            // A tap in the doober scene sends doobers over the window stack.
            Application.LoadLevel("DooberTest");
            game.RunUntil(() => false, 0.5f);
            game.Do("touch 360 640");
            Assert.True(game.RunUntil(() => WindowStackController.Instance._FocusedParent.GetComponentsInChildren<Doober>().Length > 0, 2), game.Log);
        }
    }

    [Fact]
    public void TheEditorScenePlaysAHandedInLevelAndEndsItInPlace() {
        using (var game = new GameSession()) {
            PlayerHost.SetScreenSize(720, 1280);
            Boot(game);
            Application.LoadLevel("Editor");
            Assert.True(game.RunUntil(() => Match3Controller.Instance != null && Match3Controller.Instance.ControllerReady), game.Log);
            Assert.Equal(Match3Controller.ControllerMode.EDITOR, Match3Controller.Instance.Mode);
            // The level editor hands in the level and its touch component, then shows the game.
            var level = (LevelDescription)LevelDescriptionUtils.ConstructCorrectLevelDescription("003");
            Match3Controller.Instance.SetLevelAndControllerComponent(level, new TouchableEditorGameComponent());
            Match3Controller.Instance.ShowGame();
            Assert.True(game.RunUntil(() => Match3Controller.Instance.ModelInterface != null && GameTouchManager.Instance.IsHandlingTouches), game.Log);
            game.Do("WinGame");
            // The editor's game ends in place: no results, no map, the game torn down for the next try.
            Assert.True(game.RunUntil(() => Match3Controller.Instance.GameView == null, 60), game.Log);
            Assert.Equal("Editor", Application.loadedLevelName);
            Assert.False(UIWindow<LevelResultsUI>.IsUIWindowOpen());
        }
    }

    static int Count(string log, string text) { int n = 0, i = 0; while ((i = log.IndexOf(text, i, StringComparison.Ordinal)) >= 0) { n++; i += text.Length; } return n; }

    [Fact]
    public void SoundCallsReachTheAudioMiddleware() {
        using (var game = new GameSession()) {
            Boot(game);
            // The menu's sound bank and music load with the scene.
            Assert.True(game.RunUntil(() => game.Log.Contains("PostEvent Music_Main PlaySound")), game.Log);
            Assert.Contains("LoadAsset _SoundFXGroupToDynamicallyLoad tag AUDIO_Master_SFX AUDIO_MainMenu", game.Log);
            SoundManager sound = SoundManager.Instance;
            sound.PlaySound(SoundManager.SoundType.UI_PLAY);
            sound.StopSound(SoundManager.SoundType.UI_PLAY);
            Assert.Contains("PostEvent UI/Play PlaySound", game.Log);
            Assert.Contains("PostEvent UI/Play StopSound", game.Log);
            // Sound off stops new sounds only; NONE posts nothing.
            sound.SoundOn = false;
            sound.PlaySound(SoundManager.SoundType.UI_PLAY);
            sound.SoundOn = true;
            sound.PlaySound(SoundManager.SoundType.NONE);
            Assert.Equal(1, Count(game.Log, "PostEvent UI/Play PlaySound"));
            // A preset already switched to is not switched again.
            int switches = Count(game.Log, "SwitchPreset");
            sound.SwitchPreset(SoundManager.Presets.LOADING);
            sound.SwitchPreset(SoundManager.Presets.LOADING);
            Assert.Equal(switches + 1, Count(game.Log, "SwitchPreset"));
            // Volumes go to the mixer groups and are kept for the next run.
            sound.SetMusicVolume(0.25f);
            sound.SetSoundVolume(0.5f);
            Assert.Equal(0.25f, AUDIO_Master.Instance._MusicGroup.Volume);
            Assert.Equal(0.5f, AUDIO_Master.Instance._AmbienceGroup.Volume);
            Assert.Equal(0.25f, PlayerPrefs.GetFloat("SoundManager_Music_Volume"));
        }
    }

    [Fact]
    public void IntroVideoPlaysFullScreenThenCallsBack() {
        using (var game = new GameSession()) {
            Boot(game);
            bool complete = false, ready = false;
            VideoPlayer player = VideoPlayer.PlayIntroVideo(p => ready = true, p => complete = true);
            Assert.False(player.VideoIsAboutToPlayOrFinished());
            // The video plugin hands the file to the device's movie player, which pauses the game until it ends.
            Assert.True(game.RunUntil(() => complete), game.Log);
            Assert.True(ready); // the menu hides on it
            Assert.Contains("Handheld.PlayFullScreenMovie assets/Intro/Intro_Video.mp4 (CancelOnInput", game.Log);
            Assert.True(player.VideoIsAboutToPlayOrFinished());
        }
    }

    [Fact]
    public void SmokeRunnerBootsTheGameAndRunsItsFeatures() {
        using (var game = new GameSession()) {
            game.Start("SmokeTestRunner");
            Assert.True(game.RunUntil(() => game.Log.Contains("testStarted name='Level1:0:ToMapFromMainMenu'")), game.Log);
            // The runner booted the game first and survived into the main menu, which the feature loads afresh.
            Assert.True(game.Log.IndexOf("loading scene Bootstrap") < game.Log.IndexOf("testSuiteStarted name='Level1'"));
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<SmokeTestRunner>().GetComponent<QAAutomation.Features.Level1>());
            Assert.True(game.RunUntil(() => Count(game.Log, "loading scene MainMenu") == 2 && Application.loadedLevelName == "MainMenu"));
            Assert.NotNull(PlayerData.Instance);
            UnityEngine.Object.DestroyImmediate(DebugOutputServer.Instance.gameObject);
        }
    }
    [Fact]
    public void WinGameWithTurnsLeftWinsTheRunningLevelWithThatCount() {
        using (var game = new GameSession()) {
            PlayerHost.SetScreenSize(720, 1280); // the portrait phone: the whole board in view, no gem culled
            Boot(game);
            GameSession.LoadLevel("001");
            Assert.True(game.RunUntil(() => Match3Controller.Instance != null && Match3Controller.Instance.ModelInterface != null && GameTouchManager.Instance.IsHandlingTouches), game.Log);
            Assert.NotEqual(3, (int)Match3Controller.Instance.ModelInterface.LevelTurnsRemaining);
            game.Do("WinGameWithTurnsLeft 3");
            Assert.True(game.RunUntil(() => (int)Match3Controller.Instance.ModelInterface.LevelTurnsRemaining == 3, 2), game.Log);
            // The level's win flow follows; its end sequence takes its tier from those turns (3: the second, with its sound).
            Assert.True(game.RunUntil(() => game.Log.Contains("PostEvent Gameplay/Win/GoBananas"), 10), game.Log);
            Assert.Contains("PostEvent UI/YouWin", game.Log);
            Assert.True(game.RunUntil(() => UIWindow<LevelResultsUI>.IsUIWindowOpen(), 60), game.Log);
        }
    }

    [Fact]
    public void ConsoleCommandsActOnTheGameScene() {
        using (var game = new GameSession()) {
            try {
                Boot(game);
                // Level 001 started as the level popup's PlayLevel starts it.
                GameSession.LoadLevel("001");
                Assert.True(game.RunUntil(() => GameVisuals.Instance != null && GameVisuals.Instance.gameObject.activeSelf), game.Log);
                game.Do("GameVisualsVisible false");
                Assert.False(GameVisuals.Instance.gameObject.activeSelf);
                game.Do("GameVisualsVisible true");
                Assert.True(GameVisuals.Instance.gameObject.activeSelf);
                game.Do("DisableParticles true");
                Assert.True(JellyFX.DisableParticles);
                // (WinGame itself would stay armed for the next game in this process: only listed here.)
                game.Do("help");
                Assert.Contains("WinGameWithTurnsLeft <int turns>", game.Log);
                // The game's commands leave with the game scene.
                Application.LoadLevel("MainMenu");
                Assert.True(game.RunUntil(() => Application.loadedLevelName == "MainMenu"));
                game.Do("WinGame");
                Assert.Contains("Unknown command: WinGame", game.Log);
            } finally {
                JellyFX.DisableParticles = false;
            }
        }
    }
}
