using System;
using System.Linq;
using CommonTypes;
using Match3;
using UnityEngine;
using Xunit;
using static GameSession;

// The shipped tutorial (Config-src/Tutorials/Level002Swap.json): after the intro of level 002, a
// text stage ended by a tap, then a swap stage ended by making the shown swap.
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
}
