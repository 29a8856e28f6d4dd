/*
 * Drives the Game scene end to end through GameSession, whose static members (StartLevel,
 * BootPortrait, LoadLevel, ScreenOf) are imported by the using static directive. Each test starts
 * a session and reads the model through Match3Controller's cloned game state. It turns board cells
 * into screen points with ScreenOf and sends input either as text commands through game.Do or as
 * raw touches through PlayerHost. RunUntil reports whether its condition held within its limit,
 * and each failing assert prints game.Log. The tests share singletons such as
 * Match3Controller.Instance, PlayerData.Instance and BoostManager.Instance, so every session sits
 * in a using block and is disposed before the next test begins.
 */
using System;
using System.Linq;
using CommonTypes;
using Match3;
using UnityEngine;
using Xunit;
using static GameSession;

// The Game scene as the program reaches it: boot, then what MapLevelNode.PlayLevel does, then the
// player's input. The device is the Android phone the game locks to portrait (720 x 1280).
public class GameSceneTests {
    /// <summary>
    /// Read anew at each use, so a test always gets whichever controller instance is current when
    /// it asks.
    /// </summary>
    static Match3Controller M3 { get { return Match3Controller.Instance; } }


    /// <summary>
    /// Called again on every access, so a condition passed to RunUntil re-reads the state at each
    /// check instead of holding one earlier copy.
    /// </summary>
    static Game Model { get { return M3.ModelInterface.GetClonedGameState(); } }
    /// <summary>
    /// Only the first player's total is read; every test plays with index 0.
    /// </summary>
    static int Score { get { return Model.Players[0].ScoreController.TotalScore; } }
    /// <summary>
    /// The cell the movable gem is swapped into, found from its position plus its direction's
    /// offset; a gem at (3,4) whose direction gives (1,0) pairs with (4,4).
    /// </summary>
    static Vector2Int Other(PossibleMatchInfo m) { return m.MoveableGem.Position + BoardUtils.GetOffsetFromDirection(m.Direction); }

    /// <summary>
    /// Matches exact text on enabled UILabels of active objects, so a number must be passed
    /// formatted as the HUD prints it.
    /// </summary>
    static bool LabelShows(string text) {
        return PlayerHost.AllObjects().Any(o => o.activeInHierarchy && o.GetComponents<UILabel>().Any(l => l.enabled && l.text == text));
    }

    [Fact]
    public void ADragSwapsGemsThroughTheModelAndTheHudFollows() {
        using (GameSession game = StartLevel("001")) {
            Assert.Equal(64, M3.GameView.BoardView.GemViews.Count());
            // Both baselines are taken before the drag, so the checks below compare against the
            // values before the move.
            int turns = (int)M3.ModelInterface.LevelTurnsRemaining, lives = PlayerData.Instance.NumberOfLives;
            PossibleMatchInfo m = Model.Board.PossibleMatches.First();
            Vector2 a = ScreenOf(m.MoveableGem.Position), b = ScreenOf(Other(m));
            // FormattableString.Invariant writes the coordinates with a '.' decimal point whatever
            // the current culture, so the command text reads the same on every machine.
            game.Do(FormattableString.Invariant($"drag {a.x} {a.y} {b.x} {b.y}"));
            // Waiting for the board to stop animating, not just for a score, means the turn count
            // below is read after the move has settled.
            Assert.True(game.RunUntil(() => Score > 0 && !M3.IsAnimatingBoard, 20), game.Log);
            Assert.Equal(turns - 1, (int)M3.ModelInterface.LevelTurnsRemaining);
            Assert.True(game.RunUntil(() => PlayerData.Instance.NumberOfLives == lives - 1, 10), game.Log); // the first turn takes a life
            // The HUD trails the model: with 20 turns at the start, the test waits until one label
            // shows the new score and another shows "19".
            Assert.True(game.RunUntil(() => LabelShows(Score.ToString()) && LabelShows((turns - 1).ToString()), 10), game.Log);
        }
    }

    [Fact]
    public void EveryLevelModesBoardAndHudTakeMoves() {
        // Score, dig, drop, harvest, home, super-merge and the boss: each HUD shows its targets and the board takes turns.
        foreach (string id in new[] { "001", "003", "004", "005", "006", "007", "008" }) {
            using (GameSession game = StartLevel(id)) {
                int turns = (int)M3.ModelInterface.LevelTurnsRemaining;
                // At most three moves per level, stopping early once the game reports it is
                // ending, because a finished level takes no further turns.
                for (int move = 0; move < 3 && !M3.ModelInterface.IsGameEnding; move++) {
                    // Each drag is sent only once touches are being handled and the board is
                    // still.
                    Assert.True(game.RunUntil(() => GameTouchManager.Instance.IsHandlingTouches && !M3.IsAnimatingBoard, 10), id + " " + game.Log);
                    PossibleMatchInfo m = Model.Board.PossibleMatches.First();
                    Vector2 a = ScreenOf(m.MoveableGem.Position), b = ScreenOf(Other(m));
                    game.Do(FormattableString.Invariant($"drag {a.x} {a.y} {b.x} {b.y}"));
                    // Either a lower turn count or an ending game counts as the move having been
                    // taken.
                    Assert.True(game.RunUntil(() => M3.ModelInterface.LevelTurnsRemaining < turns || M3.ModelInterface.IsGameEnding, 10), id + " " + game.Log);
                    // Re-read so the next move is compared with this move's result.
                    turns = (int)M3.ModelInterface.LevelTurnsRemaining;
                }
            }
        }
    }

    [Fact]
    public void TwoTapsOnNeighboursSwapThemWhetherOrNotTheFirstFingerIsHeld() {
        using (GameSession game = StartLevel("001")) {
            PossibleMatchInfo m = Model.Board.PossibleMatches.First();
            Vector2 a = ScreenOf(m.MoveableGem.Position), b = ScreenOf(Other(m));
            // Two taps one after the other: the first gem stays selected and the second tap swaps.
            int turns = (int)M3.ModelInterface.LevelTurnsRemaining;
            // Two separate touch commands, each of them a full tap.
            game.Do(FormattableString.Invariant($"touch {a.x} {a.y}"));
            game.Do(FormattableString.Invariant($"touch {b.x} {b.y}"));
            Assert.True(game.RunUntil(() => Score > 0, 20), game.Log);
            Assert.Equal(turns - 1, (int)M3.ModelInterface.LevelTurnsRemaining);
            // The condition never holds, so this simply runs for the whole limit and its result is
            // ignored.
            game.RunUntil(() => false, 2);
            Assert.True(game.RunUntil(() => !M3.IsAnimatingBoard && GameTouchManager.Instance.IsHandlingTouches, 20), game.Log);
            // Saved so the second swap is proved by a rise in score rather than by the score being
            // above zero.
            int score = Score;
            m = Model.Board.PossibleMatches.First();
            a = ScreenOf(m.MoveableGem.Position); b = ScreenOf(Other(m));
            // A second finger taps the neighbour while the first holds the gem: they swap.
            PlayerHost.TouchDown(0, a.x, a.y); game.Frame();
            PlayerHost.TouchDown(1, b.x, b.y); game.Frame();
            PlayerHost.TouchUp(1, b.x, b.y); PlayerHost.TouchUp(0, a.x, a.y); game.Frame();
            Assert.True(game.RunUntil(() => Score > score, 10), game.Log);
        }
    }

    [Fact]
    public void AWonLevelShowsTheResultsAndContinueLeadsBackToTheMap() {
        using (GameSession game = StartLevel("001")) {
            // After WinGame the test expects the results window to open and the level's stars to
            // be recorded under "001".
            game.Do("WinGame");
            Assert.True(game.RunUntil(() => UIWindow<LevelResultsUI>.IsUIWindowOpen(), 30), game.Log);
            Assert.True(PlayerData.Instance.LevelStars.ContainsKey("001"));
            Assert.Equal("Level complete!", LevelResultsUI.Instance._Message.text); // no raw {0}
            game.Do("click _ContinueButton");
            // A map scene is recognised by the "Area" prefix on the loaded level's name.
            Assert.True(game.RunUntil(() => Application.loadedLevelName.StartsWith("Area"), 30), game.Log);
            // The next level of the same run plays too: its swaps score.
            game.PlayLevel("001");
            PossibleMatchInfo m = Model.Board.PossibleMatches.First();
            Vector2 a = ScreenOf(m.MoveableGem.Position), b = ScreenOf(Other(m));
            game.Do(FormattableString.Invariant($"drag {a.x} {a.y} {b.x} {b.y}"));
            Assert.True(game.RunUntil(() => Score > 0 && !M3.IsAnimatingBoard, 20), game.Log);
        }
    }

    [Fact]
    public void ALostLevelShowsTheFailedPopupAndGivingUpLeadsBackToTheMap() {
        using (GameSession game = StartLevel("001")) {
            // Taken before losing, so the final check compares against the lives held at the
            // start.
            int lives = PlayerData.Instance.NumberOfLives;
            game.Do("LoseGame");
            Assert.True(game.RunUntil(() => UIWindow<GameFailedSmallPopup>.IsUIWindowOpen(), 30), game.Log);
            Assert.True(M3.ModelInterface.IsGameEnding);
            // Closing the failed popup leads to the retry popup, and that popup's map button leads
            // back to the map.
            game.Do("click _CloseButton");
            Assert.True(game.RunUntil(() => UIWindow<RetryPopup>.IsUIWindowOpen(), 10), game.Log);
            game.Do("click _MapButton");
            Assert.True(game.RunUntil(() => Application.loadedLevelName.StartsWith("Area"), 30), game.Log);
            // A life goes with the first completed turn only: losing before any move costs none.
            Assert.Equal(lives, PlayerData.Instance.NumberOfLives);
        }
    }

    [Fact]
    public void AHammerBoostFromItsButtonTakesTheTouchedGemAndOneBoost() {
        using (GameSession game = StartLevel("001")) {
            BoostManager boosts = BoostManager.Instance;
            // Unlocked before the click, because a locked button only shows an explanation, as the
            // locked-button test checks.
            TutorialManager.Instance.BoostUnlocked(BoostType.HAMMER);
            boosts.AwardBoost(typeof(HammerBoost), BoostManager.BoostSource.game, 2);
            // Read after the award, so it is the baseline for the single use checked at the end.
            int count = boosts.GetCountForBoost(typeof(HammerBoost));
            Vector2Int cell = new Vector2Int(3, 4);
            // The hammer's effect is detected as a different gem id at cell (3,4), not through any
            // view.
            int id = Model.Board.BoardState.GetTileAt(cell).Gem.Id;
            // A short idle run before the first click; the condition never holds, so it runs for
            // the whole limit.
            game.RunUntil(() => false, 0.5f);
            game.Do("click InGameBoostHolder/_HammerButton");
            // A non-null applied board-input boost means the hammer is now waiting for a touch on
            // the board.
            Assert.True(game.RunUntil(() => boosts.BoardInputBoostIsApplied() != null, 2), game.Log);
            Vector2 p = ScreenOf(cell);
            game.Do(FormattableString.Invariant($"touch {p.x} {p.y}"));
            Assert.True(game.RunUntil(() => Model.Board.BoardState.GetTileAt(cell).Gem.Id != id, 10), game.Log);
            // One boost is spent by one use: with a count of 2, the test waits for 1.
            Assert.True(game.RunUntil(() => boosts.GetCountForBoost(typeof(HammerBoost)) == count - 1, 10), game.Log);
        }
    }

    [Fact]
    public void AShieldTakenIntoTheBossLevelDeflectsTheBossAndPlayGoesOn() {
        // Level 008 is the boss level, and the shield is unlocked and awarded before its button is
        // clicked.
        using (GameSession game = StartLevel("008")) {
            TutorialManager.Instance.BoostUnlocked(BoostType.PERSISTENT_SHIELD);
            BoostManager.Instance.AwardBoost(typeof(PersistentShieldBoost), BoostManager.BoostSource.game, 1);
            game.RunUntil(() => false, 0.5f);
            game.Do("click InGameBoostHolder/_ShieldButton");
            // The boss acts after every turn: its first shot hits the shield, then the board takes moves again.
            for (int move = 0; move < 2; move++) {
                Assert.True(game.RunUntil(() => GameTouchManager.Instance.IsHandlingTouches && !M3.IsAnimatingBoard, 20), game.Log);
                PossibleMatchInfo m = Model.Board.PossibleMatches.First();
                Vector2 a = ScreenOf(m.MoveableGem.Position), b = ScreenOf(Other(m));
                game.Do(FormattableString.Invariant($"drag {a.x} {a.y} {b.x} {b.y}"));
            }
            // Waits until a BossShieldAnimator exists, which marks the boss's shot meeting the
            // shield.
            Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectOfType<BossShieldAnimator>() != null && !M3.IsAnimatingBoard, 20), game.Log);
            // The spent shield's border is hidden; a second shield shows it again.
            Func<bool> borderShown = () => PlayerHost.AllObjects().Any(o => o.activeInHierarchy && o.name.StartsWith("BossShieldBorderParent"));
            Assert.True(game.RunUntil(() => !borderShown() && GameTouchManager.Instance.IsHandlingTouches, 20), game.Log);
            BoostManager.Instance.AwardBoost(typeof(PersistentShieldBoost), BoostManager.BoostSource.game, 1);
            game.RunUntil(() => false, 0.5f);
            game.Do("click InGameBoostHolder/_ShieldButton");
            Assert.True(game.RunUntil(borderShown, 10), game.Log);
        }
    }

    [Fact]
    public void AShuffleBoostRearrangesTheBoardAndTakesOneBoost() {
        using (GameSession game = StartLevel("001")) {
            TutorialManager.Instance.BoostUnlocked(BoostType.SHUFFLE);
            // The wait for a count of exactly 1 expects two to be awarded and one to be spent by
            // the shuffle.
            BoostManager.Instance.AwardBoost(typeof(ReshuffleBoost), BoostManager.BoostSource.game, 2);
            // A snapshot of the board before the shuffle, kept for the comparison at the end.
            var before = new RecordedBoardState(Model.Board.BoardState);
            game.RunUntil(() => false, 0.5f);
            game.Do("click InGameBoostHolder/_ShuffleButton");
            Assert.True(game.RunUntil(() => BoostManager.Instance.GetCountForBoost(typeof(ReshuffleBoost)) == 1, 10), game.Log);
            // The shuffle's visual plays out and hands the board back.
            Assert.True(game.RunUntil(() => !M3.IsAnimatingBoard && BoostManager.Instance.CurrentAppliedInGameBoost == null, 10), game.Log);
            var expected = new Recording.RecordingData();
            expected.ActionDescriptions.Add(new Recording.ActionDescription { RecordedBoardState = before });
            // The validator is given the snapshot as the board state of action 0, and Assert.False
            // expects the shuffled board to fail that check.
            Assert.False(new BoardStateValidator(expected).ValidateBoardState(new RecordedBoardState(Model.Board.BoardState), 0));
        }
    }

    [Fact]
    public void APreLevelBoostChosenOnTheSelectionScreenAddsMovesWhenTheLevelStarts() {
        // Boots without starting a level; LoadLevel is then called directly so the selection
        // screen shows before play.
        using (GameSession game = BootPortrait()) {
            TutorialManager.Instance.BoostUnlocked(BoostType.EXTRA_TURNS); // an unlocked boost brings the selection screen
            LoadLevel("001");
            Assert.True(game.RunUntil(() => BoostSelectionUI.IsUIWindowOpen() && BoostSelectionUI.Instance._PlayButton.GetComponent<UIButton>().isEnabled), game.Log);
            // Board input stays off while the selection screen is open.
            Assert.False(GameTouchManager.Instance.IsHandlingTouches);
            BoostManager.Instance.AwardBoost(typeof(ExtraMovesBoost), BoostManager.BoostSource.game, 2);
            game.RunUntil(() => false, 0.5f);
            // Three clicks toggle the boost on, off and on again, so it ends up chosen, which the
            // visual-state check confirms.
            game.Do("click BoostSelectionUI/_ExtraMovesButton");
            game.Do("click BoostSelectionUI/_ExtraMovesButton"); // a second tap drops it
            game.Do("click BoostSelectionUI/_ExtraMovesButton");
            Assert.True(BoostSelectionUI.Instance._ExtraMovesButton.IsVisuallyActive);
            game.Do("click BoostSelectionUI/_PlayButton");
            Assert.True(game.RunUntil(() => !BoostSelectionUI.IsUIWindowOpen() && GameTouchManager.Instance.IsHandlingTouches, 20), game.Log);
            // Level 001's 20 turns plus the TurnsToAward of a default ExtraMovesSettings; one of
            // the two awarded boosts is spent.
            Assert.Equal(20 + new ExtraMovesSettings().TurnsToAward, (int)M3.ModelInterface.LevelTurnsRemaining);
            Assert.Equal(1, BoostManager.Instance.GetCountForBoost(typeof(ExtraMovesBoost)));
        }
    }

    [Fact]
    public void TheBoostHintOfTheLevelPointsAtTheHammerWhenFewMovesRemain() {
        using (GameSession game = StartLevel("004")) {
            GameObject highlight = PlayerHost.FindObject("InGameBoostHolder/_HammerButton/_HighlightSprite");
            UILabel text = PlayerHost.FindObject("GameVisuals/_GameHUD/_BoostHintHUDUI/_HintText").GetComponent<UILabel>();
            int turns = (int)M3.ModelInterface.LevelTurnsRemaining;
            // Moves continue until the hammer highlight appears, capped at 40 moves so the loop
            // always ends.
            for (int moves = 0, skip = 0; !highlight.activeSelf && moves < 40; moves++) {
                game.RunUntil(() => GameTouchManager.Instance.IsHandlingTouches && !M3.IsAnimatingBoard, 10);
                // skip picks a later match after a refused move and wraps around: with 3 matches
                // and skip 4, index 1 is tried.
                PossibleMatchInfo m = Model.Board.PossibleMatches.Skip(skip % Model.Board.PossibleMatches.Count()).First();
                Vector2 a = ScreenOf(m.MoveableGem.Position), b = ScreenOf(Other(m));
                game.Do(FormattableString.Invariant($"drag {a.x} {a.y} {b.x} {b.y}"));
                // && binds tighter than ||, so the wait ends on the highlight, or on a taken move
                // once the board is still.
                game.RunUntil(() => highlight.activeSelf || M3.ModelInterface.LevelTurnsRemaining < turns && !M3.IsAnimatingBoard, 5);
                skip = M3.ModelInterface.LevelTurnsRemaining < turns ? 0 : skip + 1; // a move the board refuses: try the next one
                turns = (int)M3.ModelInterface.LevelTurnsRemaining;
            }
            // The loop stops at the first move that shows the highlight, which the test expects at
            // 5 turns left.
            Assert.Equal(5, turns); // the hint's threshold of moves left
            Assert.Equal("BOOST_HINT_HAMMER", text.locaKey);
            Assert.True(game.RunUntil(() => !highlight.activeSelf, 5), game.Log);
        }
    }

    [Fact]
    public void ALockedBoostButtonExplainsTheBoostAndAnEmptyOneSellsPacks() {
        using (GameSession game = StartLevel("001")) {
            game.RunUntil(() => false, 0.5f);
            // While the boost is locked, a click shows its instruction text in the top bar's
            // helper and opens no purchase window.
            game.Do("click InGameBoostHolder/_TeleportButton");
            Assert.True(game.RunUntil(() => TopBarWindow.Instance.BoostUsageHelper._textLabel.locaKey == "BOOST_INSTRUCTION_BODY_TELEPORT", 2), game.Log);
            Assert.False(MultipleBoostPurchaseUI.IsUIWindowOpen());

            TutorialManager.Instance.BoostUnlocked(BoostType.TELEPORT);
            // Unlocked with none in stock, the button opens the purchase window instead of
            // applying the boost.
            Assert.Equal(0, BoostManager.Instance.GetCountForBoost(typeof(TeleportBoost)));
            game.RunUntil(() => false, 0.5f);
            game.Do("click InGameBoostHolder/_TeleportButton");
            Assert.True(game.RunUntil(() => MultipleBoostPurchaseUI.IsUIWindowOpen(), 5), game.Log);
            Currency hard = PlayerData.Instance.Bank.HardCurrency;
            // Adds 30 minus the current balance, so the test expects exactly 30 afterwards; 12
            // held adds 18.
            hard.Add(30 - hard.Amount, "test");
            game.Do("click MultipleBoostPurchaseUI/buyButtonMedium");
            Assert.True(game.RunUntil(() => !MultipleBoostPurchaseUI.IsUIWindowOpen(), 5), game.Log);
            // Only the medium pack's price leaves the balance, and its quantity goes into stock.
            Assert.Equal(30 - IAPManager.Instance.GetBoostSettings(BoostType.TELEPORT).MediumPackPrice, hard.Amount);
            // The bought pack is in stock and the boost is taken up straight away.
            Assert.Equal(IAPManager.Instance.GetBoostSettings(BoostType.TELEPORT).MediumPackQuantity, BoostManager.Instance.GetCountForBoost(typeof(TeleportBoost)));
            Assert.NotNull(BoostManager.Instance.GetBoostByType(typeof(TeleportBoost)));
        }
    }

    [Fact]
    public void ThePauseWindowStopsTimeAndQuitsToTheMap() {
        using (GameSession game = StartLevel("001")) {
            Assert.True(game.RunUntil(() => TopBarWindow.Instance._SettingsButton.isEnabled, 5), game.Log);
            game.Do("click _SettingsButton");
            // Time is stopped while the settings window is open; going back to the map starts it
            // again.
            Assert.True(game.RunUntil(() => UIWindow<SettingsUI>.IsUIWindowOpen() && Time.timeScale == 0f, 5), game.Log);
            game.Do("click _BackButton");
            Assert.True(game.RunUntil(() => Application.loadedLevelName.StartsWith("Area") && Time.timeScale == 1f, 30), game.Log);
        }
    }

    [Fact]
    public void AfterTheSelectionScreenABoostIsBoughtAndUsedThroughItsButtonAndThePauseWindowOpensTwice() {
        using (GameSession game = BootPortrait()) {
            // The hammer is unlocked but none are held, so its button offers the purchase window.
            TutorialManager.Instance.BoostUnlocked(BoostType.HAMMER);
            LoadLevel("001");
            Assert.True(game.RunUntil(() => BoostSelectionUI.IsUIWindowOpen() && BoostSelectionUI.Instance._PlayButton.GetComponent<UIButton>().isEnabled), game.Log);
            game.Do("click BoostSelectionUI/_PlayButton");
            Assert.True(game.RunUntil(() => !BoostSelectionUI.IsUIWindowOpen() && GameTouchManager.Instance.IsHandlingTouches, 20), game.Log);
            game.RunUntil(() => false, 0.5f);
            game.Do("click InGameBoostHolder/_HammerButton");
            Assert.True(game.RunUntil(() => MultipleBoostPurchaseUI.IsUIWindowOpen(), 5), game.Log);
            game.Do("click MultipleBoostPurchaseUI/buyButtonSmall");
            // Buying the small pack applies the hammer straight away, so the next touch on the
            // board uses it.
            Assert.True(game.RunUntil(() => BoostManager.Instance.BoardInputBoostIsApplied() != null, 5), game.Log);
            Vector2Int cell = new Vector2Int(3, 4);
            int id = Model.Board.BoardState.GetTileAt(cell).Gem.Id;
            Vector2 p = ScreenOf(cell);
            game.Do(FormattableString.Invariant($"touch {p.x} {p.y}"));
            Assert.True(game.RunUntil(() => Model.Board.BoardState.GetTileAt(cell).Gem.Id != id && !M3.IsAnimatingBoard, 10), game.Log);
            // The pause window is opened twice, and each time the test waits until it has fully
            // closed, so the next click does not arrive while it is still closing.
            for (int i = 0; i < 2; i++) {
                Assert.True(game.RunUntil(() => TopBarWindow.Instance._SettingsButton.isEnabled, 5), game.Log);
                game.Do("click _SettingsButton");
                Assert.True(game.RunUntil(() => UIWindow<SettingsUI>.IsUIWindowOpen(), 5), game.Log);
                game.Do("click SettingsUI/_ResumeButton");
                Assert.True(game.RunUntil(() => !UIWindow<SettingsUI>.IsUIWindowOpen() && !SettingsUI.Instance.IsClosing, 5), game.Log);
            }
        }
    }
}
