using System;
using System.Linq;
using CommonTypes;
using Match3;
using UnityEngine;
using Xunit;
using static GameSession;

// The shipped tutorials (Config-src/Tutorials), one per trigger the game fires: after the intro of
// level 002 a text stage ended by a tap, then a swap stage ended by making the shown swap; the
// others as the tests below run them.
public class TutorialTests {
    const TutorialData.TutorialDataTrigger After = TutorialData.TutorialDataTrigger.AFTER_LEVEL_INTRO;
    static Match3Controller M3 { get { return Match3Controller.Instance; } }
    static TutorialView View { get { return TutorialView.Instance; } }
    static Game Model { get { return M3.ModelInterface.GetClonedGameState(); } }

    static void Boot(GameSession game) {
        PlayerHost.SetScreenSize(720, 1280);
        game.Start();
        Assert.True(game.RunUntil(() => Application.loadedLevelName == "MainMenu"), game.Log);
    }

    static void Drag(GameSession game, Vector2Int from, Vector2Int to) {
        Vector2 a = ScreenOf(from), b = ScreenOf(to);
        game.Do(FormattableString.Invariant($"drag {a.x} {a.y} {b.x} {b.y}"));
    }

    static bool StageShown(TutorialStageData.TutorialStageType type) {
        return View != null && View.IsOpen() && View.CurrentTutorialStage != null && View.CurrentTutorialStage.StageType == type;
    }

    [Fact]
    public void ALevelTutorialRunsItsStagesToTheEndAndIsSavedAsDone() {
        string data;
        using (var game = new GameSession()) {
            data = game.DataPath;
            Boot(game);
            Assert.Equal(2, TutorialManager.Instance.GetUnseenTutorial("002", After).TutorialStages.Count);
            LoadLevel("002");
            Assert.True(game.RunUntil(() => StageShown(TutorialStageData.TutorialStageType.TEXT), 30), game.Log);
            game.RunUntil(() => false, 1);
            // A trigger the stage does not wait for leaves it in place; a tap anywhere ends it.
            View.StageEndTrigger(TutorialStageData.TutorialStageEndTrigger.SWAP);
            Assert.True(StageShown(TutorialStageData.TutorialStageType.TEXT));
            game.Do("click TutorialView/_FullScreenTouchCollider");
            Assert.True(game.RunUntil(() => StageShown(TutorialStageData.TutorialStageType.MAKE_SWAP) && GameTouchManager.Instance.IsHandlingTouches, 10), game.Log);
            Assert.False(UIWindow<BoostSelectionUI>.IsUIWindowOpen());
            // Only the two shown gems move: another swap is refused and the stage stays.
            int turns = (int)M3.ModelInterface.LevelTurnsRemaining;
            Drag(game, new Vector2Int(0, 7), new Vector2Int(1, 7));
            game.RunUntil(() => false, 2);
            Assert.True(StageShown(TutorialStageData.TutorialStageType.MAKE_SWAP));
            Assert.Equal(turns, (int)M3.ModelInterface.LevelTurnsRemaining);
            // The shown swap lines up three gems (level 002's starting row), ends the last stage and the tutorial.
            Drag(game, new Vector2Int(3, 6), new Vector2Int(4, 6));
            Assert.True(game.RunUntil(() => !UIWindow<TutorialView>.IsUIWindowOpen() && !M3.IsAnimatingBoard, 20), game.Log);
            Assert.Equal(turns - 1, (int)M3.ModelInterface.LevelTurnsRemaining);
            Assert.True(TutorialManager.Instance.HasTutorialBeenCompleted("002", After));
            // The level goes on with the whole board open to the player.
            Assert.True(game.RunUntil(() => GameTouchManager.Instance.IsHandlingTouches, 10), game.Log);
            PossibleMatchInfo m = Model.Board.PossibleMatches.First();
            Drag(game, m.MoveableGem.Position, m.MoveableGem.Position + BoardUtils.GetOffsetFromDirection(m.Direction));
            Assert.True(game.RunUntil(() => (int)M3.ModelInterface.LevelTurnsRemaining == turns - 2, 20), game.Log);
        }
        using (var again = new GameSession(data)) {
            Boot(again);
            Assert.Null(TutorialManager.Instance.GetUnseenTutorial("002", After));
        }
    }

    [Fact]
    public void ATutorialShowsOnlyOnItsLevelAndTriggerWhileUnseen() {
        using (var game = new GameSession()) {
            Boot(game);
            TutorialManager tutorials = TutorialManager.Instance;
            Assert.NotNull(tutorials.GetUnseenTutorial("002", After));
            Assert.Null(tutorials.GetUnseenTutorial("002", TutorialData.TutorialDataTrigger.BEFORE_LEVEL_INTRO));
            Assert.Null(tutorials.GetUnseenTutorial("001", After));
            // Skipping hides every tutorial and reports all as done, without touching the saved set.
            tutorials.SkipAllTutorial = true;
            Assert.Null(tutorials.GetUnseenTutorial("002", After));
            Assert.True(tutorials.HasTutorialBeenCompleted("002", After));
            tutorials.SkipAllTutorial = false;
            Assert.False(tutorials.HasTutorialBeenCompleted("002", After));
            // Progress on the level counts every trigger of it as seen.
            tutorials.GameProgressOccurredOnLevel("002");
            Assert.True(tutorials.HasTutorialBeenCompleted("002", TutorialData.TutorialDataTrigger.NONE));
            Assert.Null(tutorials.GetUnseenTutorial("002", After));
        }
    }

    // Frames until the stage shows, then a second for it to fade in and take input.
    static void AwaitStage(GameSession game, TutorialStageData.TutorialStageType type, Func<bool> also = null) {
        Assert.True(game.RunUntil(() => StageShown(type) && (also == null || also()), 40), game.Log);
        game.RunUntil(() => false, 1);
    }

    [Fact]
    public void TheWorldMapTutorialPointsAtTheUnlockedIslandWhichOpensIt() {
        using (var game = new GameSession()) {
            Boot(game);
            foreach (string level in new[] { "001", "002", "003", "004", "Gate1" }) PlayerData.Instance.RegisterNewScore(new Stage(level, 1000, 3), true);
            MapProgressController.Instance.AreaCompleted("Area1");
            SceneLoader.Instance.DownloadAndLoadScene("WorldMap_Portrait", true, () => { });
            AwaitStage(game, TutorialStageData.TutorialStageType.POINT_AT_WORLD_MAP_ISLAND);
            game.Do("click WorldMap/Area2");
            Assert.True(game.RunUntil(() => Application.loadedLevelName == "Area2", 30), game.Log);
            Assert.True(TutorialManager.Instance.HasTutorialBeenCompleted("WORLD_MAP", TutorialData.TutorialDataTrigger.WORLD_MAP_ISLAND_REACHED));
        }
    }

    [Fact]
    public void ThePreLevelTutorialGivesAnExtraMovesBoostToPickOnTheSelectionScreen() {
        using (var game = new GameSession()) {
            Boot(game);
            LoadLevel("005");
            AwaitStage(game, TutorialStageData.TutorialStageType.INGAME_BOOST_SELECT);
            Assert.True(TutorialManager.Instance.IsBoostUnlocked(BoostType.EXTRA_TURNS));
            game.Do("click TutorialView/Portrait Collider Helper"); // the tap-through over the boost button (portrait)
            Assert.True(game.RunUntil(() => !UIWindow<TutorialView>.IsUIWindowOpen(), 10), game.Log);
            Assert.True(TutorialManager.Instance.HasTutorialBeenCompleted("005", TutorialData.TutorialDataTrigger.OPEN_PRE_LEVEL_UI));
            Assert.True(BoostSelectionUI.Instance._ExtraMovesButton.IsVisuallyActive);
            int turns = (int)M3.ModelInterface.LevelTurnsRemaining;
            game.Do("click BoostSelectionUI/_PlayButton");
            Assert.True(game.RunUntil(() => GameTouchManager.Instance.IsHandlingTouches && (int)M3.ModelInterface.LevelTurnsRemaining == turns + new ExtraMovesSettings().TurnsToAward, 20), game.Log);
        }
    }

    [Fact]
    public void InGameTutorialsRunBeforeTheIntroAndOnReachingTheDigLevelsLastRows() {
        using (var game = new GameSession()) {
            Boot(game);
            LoadLevel("004");
            AwaitStage(game, TutorialStageData.TutorialStageType.TEXT);
            game.Do("click TutorialView/_FullScreenTouchCollider");
            Assert.True(game.RunUntil(() => !UIWindow<TutorialView>.IsUIWindowOpen() && M3.GameView.BoardView.GetGemViewAtGridPosition(new Vector2Int(0, 0)) != null, 30), game.Log);
        }
        using (var game = new GameSession()) {
            Boot(game);
            LoadLevel("003"); // all eight rows show at once: the dig level's last rows are reached at its start
            AwaitStage(game, TutorialStageData.TutorialStageType.TEXT);
            Assert.Equal("TUTORIAL_003_LAST_ROWS", View.CurrentTutorialStage.TextKey);
            game.Do("click TutorialView/_FullScreenTouchCollider");
            Assert.True(game.RunUntil(() => !UIWindow<TutorialView>.IsUIWindowOpen(), 10), game.Log);
            Assert.True(TutorialManager.Instance.HasTutorialBeenCompleted("003", TutorialData.TutorialDataTrigger.DUG_TO_LAST_LEVEL));
        }
    }
}
