using System;
using System.Linq;
using CommonTypes;
using Match3;
using UnityEngine;
using Xunit;
using static GameSession;

// Jobs around a level (leaving by the back key, retry, collectible rescue and set prizes, hints),
// each from the boot as the program reaches it, on the portrait phone (720 x 1280).
public class LevelJobTests {
    /// <summary>
    /// Read on every use instead of kept, so a check sees whichever controller instance exists
    /// after scene loads and retries.
    /// </summary>
    static Match3Controller M3 { get { return Match3Controller.Instance; } }
    /// <summary>
    /// Each access asks the model interface for a new game state, so possible matches must be read
    /// again after every move, not kept from before.
    /// </summary>
    static Game Model { get { return M3.ModelInterface.GetClonedGameState(); } }

    /// <summary>
    /// The field is private, so it is read through reflection; PlayToTheEnd takes a null value to
    /// mean no row scroll is under way on the board.
    /// </summary>
    static readonly System.Reflection.FieldInfo RowMove = typeof(GameVisuals).GetField("_rowMoveTween", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

    // Drags the possible match that ranks highest until the level ends.
    internal static void PlayToTheEnd(GameSession game, Func<PossibleMatchInfo, int> rank) {
        // The move cap of 60 keeps a level that never ends from looping forever. The turn count is
        // taken before the drag so the wait below can tell that the move used a turn.
        for (int moves = 0; moves < 60 && !M3.ModelInterface.IsGameEnding; moves++) {
            int turns = (int)M3.ModelInterface.LevelTurnsRemaining;
            // A dig board scrolls to the rows dug to after the board's own animation: its cells are on screen once that ends.
            Assert.True(game.RunUntil(() => GameTouchManager.Instance.IsHandlingTouches && !M3.IsAnimatingBoard && RowMove.GetValue(GameVisuals.Instance) == null || M3.ModelInterface.IsGameEnding, 20), game.Log);
            if (M3.ModelInterface.IsGameEnding) break;
            // Highest rank first; OrderByDescending is stable, so ties keep the board's own order
            // of possible matches. First throws if the board lists no possible match.
            PossibleMatchInfo m = Model.Board.PossibleMatches.OrderByDescending(rank).First();
            // a is the moveable gem's cell and b the neighbouring cell in the match's direction,
            // both turned into pixels inside those cells.
            Vector2 a = ScreenOf(m.MoveableGem.Position), b = ScreenOf(m.MoveableGem.Position + BoardUtils.GetOffsetFromDirection(m.Direction));
            // Invariant formatting writes the coordinates with a dot whatever the machine's
            // culture, so the drag command gets the same text on every machine.
            game.Do(FormattableString.Invariant($"drag {a.x} {a.y} {b.x} {b.y}"));
            // The result is ignored: if no turn was used within 10 seconds, the next loop's assert
            // on a still board fails instead.
            game.RunUntil(() => M3.ModelInterface.LevelTurnsRemaining < turns || M3.ModelInterface.IsGameEnding, 10);
        }
    }

    [Fact]
    public void AHomeLevelWonByGuidingTheMoshlingHomeShowsTheResults() {
        using (GameSession game = StartLevel("006")) {
            PlayToTheEnd(game, m => {
                // The rank is 1 when the match's first gem has the colour of the home mode's
                // current target and 0 otherwise, so target-colour matches are dragged first; the
                // gem type from the bitmask is not used.
                GemUtils.GetGemTypeColorFromBitmask(((HomeLevelModeInfo)Model.Players[0].LevelMode.GetLevelModeInfo()).CurrentTarget, out GemType type, out GemColor colour);
                return m.AllGems[0].Color == colour ? 1 : 0;
            });
            Assert.True(game.RunUntil(() => UIWindow<LevelResultsUI>.IsUIWindowOpen(), 30), game.Log);
        }
    }

    [Fact]
    public void ADigLevelLostCountsTheRowsDownToTheMoshlingAndDiggingToItWins() {
        using (GameSession game = StartLevel("003")) {
            // A console command given through Do, the same way as a line of the player's stdin.
            game.Do("LoseGame");
            Assert.True(game.RunUntil(() => UIWindow<GameFailedSmallPopup>.IsUIWindowOpen(), 30), game.Log);
            // The exact text the popup shows when level 003 is lost at once, before any move.
            Assert.Equal("Only 7 rows to go!", GameFailedSmallPopup.Instance._ProgressMessageLabel.text);
        }
        // A second, separate session: the first one ended in a loss, and this one plays the same
        // level from the boot to a win.
        using (GameSession game = StartLevel("003")) {
            // Ranks each match by the largest row index among its gems, so matches that reach the
            // highest row are dragged first.
            PlayToTheEnd(game, m => m.AllGems.Max(g => g.Position.y));
            Assert.True(game.RunUntil(() => UIWindow<LevelResultsUI>.IsUIWindowOpen(), 30), game.Log);
        }
    }

    [Fact]
    public void AFirstWinPostsTheLevelsStoryToTheSignedInPlayersTimeline() {
        using (GameSession game = BootPortrait()) {
            // Signs the player in before the level, so the win has a signed-in player to post for.
            ServerTests.Login(game);
            game.PlayLevel("001");
            game.Do("WinGame");
            Assert.True(game.RunUntil(() => UIWindow<LevelResultsUI>.IsUIWindowOpen(), 30), game.Log);
            Assert.Contains("posted me/moshlingrescue:complete {\"id\":", game.Log);
            Assert.Contains("\"path\":\"me/moshlingrescue:complete\",\"level\":\"700000000000001\"}", game.Log);
        }
    }

    [Fact]
    public void BackKeyInALevelOffersTheMapAndLeavesTheLevel() {
        using (GameSession game = StartLevel("001")) {
            game.Do("key Escape");
            Assert.True(game.RunUntil(() => UIWindow<LeaveGamePopUp>.IsUIWindowOpen(), 5), game.Log);
            // From inside a level the popup shows its exit-to-map part and hides its exit-game
            // part.
            Assert.True(LeaveGamePopUp.Instance._exitToMapRoot.activeSelf);
            Assert.False(LeaveGamePopUp.Instance._exitGameRoot.activeSelf);
            game.Do("click _returnToMapButton");
            Assert.True(game.RunUntil(() => Application.loadedLevelName.StartsWith("Area"), 30), game.Log);
        }
    }

    [Fact]
    public void RetryFromThePauseWindowKeepsTheViewWithAFreshModel() {
        using (GameSession game = StartLevel("001")) {
            // View, model and turn count are kept from before the retry: afterwards the model must
            // be a new object while the view stays the same one.
            GameView view = M3.GameView;
            ModelInterface model = M3.ModelInterface;
            int turns = (int)model.LevelTurnsRemaining;
            Assert.True(game.RunUntil(() => TopBarWindow.Instance._SettingsButton.isEnabled, 5), game.Log);
            game.Do("click _SettingsButton");
            Assert.True(game.RunUntil(() => UIWindow<SettingsUI>.IsUIWindowOpen(), 5), game.Log);
            game.Do("click _RetryButton");
            Assert.True(game.RunUntil(() => M3.ModelInterface != model && GameTouchManager.Instance.IsHandlingTouches && !M3.IsAnimatingBoard, 30), game.Log);
            Assert.Same(view, M3.GameView);
            Assert.Equal("Game", Application.loadedLevelName);
            Assert.Equal(turns, (int)M3.ModelInterface.LevelTurnsRemaining);
            Assert.NotNull(M3.GameView.BoardView.GetGemViewAtGridPosition(new Vector2Int(0, 0)));
        }
    }

    [Fact]
    public void AWinThatCompletesACollectionSetPaysItsPrizesAndShowsTheRescue() {
        using (GameSession game = BootPortrait()) {
            // Every level but 003 (which rescues Jeepers) done: winning 003 completes Jeepers' set.
            MapProgressController map = MapProgressController.Instance;
            // A score of 1000 is set for every level in every area except 003, so a win on 003 is
            // what completes the set.
            foreach (string area in map.AreaOrderData.AreaNames)
                foreach (string id in map.GetMapAreaData(area).LevelIDs)
                    if (id != "003") PlayerData.Instance.LevelScores[id] = 1000;
            game.PlayLevel("003");
            Moshling jeepers = M3.GameView.BoardView.GetMoshlingReward();
            Assert.Equal("Jeepers", jeepers.DisplayName);
            MoshlingGroup group = MoshlingLoader.LoadMoshlingGroup(jeepers.CollectionSet.ToString());
            // At least one prize must be non-zero, or the balance check after the win could not
            // tell payment from no payment.
            Assert.True(group.CollectSoftPrize + group.CollectHardPrize > 0);
            Bank bank = PlayerData.Instance.Bank;
            // Balances are read before the win; after Retry each must rise by exactly its prize,
            // e.g. soft 500 and prize 200 must become 700.
            int soft = bank.SoftCurrency.Amount, hard = bank.HardCurrency.Amount;
            game.Do("WinGame");
            Assert.True(game.RunUntil(() => UIWindow<LevelResultsUI>.IsUIWindowOpen(), 30), game.Log);
            game.Do("click _RetryButton");
            Assert.True(game.RunUntil(() => bank.SoftCurrency.Amount == soft + group.CollectSoftPrize && bank.HardCurrency.Amount == hard + group.CollectHardPrize, 10), game.Log);
            Assert.True(game.RunUntil(() => GameTouchManager.Instance.IsHandlingTouches && !M3.IsAnimatingBoard, 30), game.Log);
            // Jeepers is already rescued now; the cheat shows the reward again, and Continue rescues.
            Cheats.AlwaysShowMoshlingReward = true;
            // The cheat flag is static and the next session in the process shares it, so finally
            // clears it even when an assert fails.
            try {
                game.Do("WinGame");
                Assert.True(game.RunUntil(() => UIWindow<LevelResultsUI>.IsUIWindowOpen(), 30), game.Log);
                // The first Continue shows the reward on the results, the second leaves for the rescue.
                game.Do("click _ContinueButton");
                // Checked right after the first click, with no extra frames, so the window is
                // still open.
                Assert.True(UIWindow<LevelResultsUI>.IsUIWindowOpen());
                game.Do("click _ContinueButton");
                Assert.True(game.RunUntil(() => MoshlingUnlockRoot.Instance != null && MoshlingUnlockRoot.Instance.gameObject.activeInHierarchy, 30), game.Log);
                Assert.Equal("Jeepers", MoshlingUnlockRoot.Instance.Moshling.DisplayName);
                Assert.Equal("Game", Application.loadedLevelName);
            } finally {
                Cheats.AlwaysShowMoshlingReward = false;
            }
        }
    }

    [Fact]
    public void ARescueEndsInTheTreehouseWhoseCloseButtonLeadsBackToTheMap() {
        using (GameSession game = BootPortrait()) {
            // Only 001 and 002 are scored, so winning 003 completes set 1, the group loaded below
            // by the key "1".
            foreach (string id in new[] { "001", "002" }) PlayerData.Instance.LevelScores[id] = 1000;
            game.PlayLevel("003"); // rescues Jeepers, the last of set 1
            Bank bank = PlayerData.Instance.Bank;
            int soft = bank.SoftCurrency.Amount, hard = bank.HardCurrency.Amount;
            game.Do("WinGame");
            Assert.True(game.RunUntil(() => UIWindow<LevelResultsUI>.IsUIWindowOpen(), 30), game.Log);
            game.Do("click _ContinueButton");
            game.Do("click _ContinueButton");
            // Continue pays the completed set's prizes too (H2), as Retry does.
            MoshlingGroup group = MoshlingLoader.LoadMoshlingGroup("1");
            // Compares both balances in one tuple, read right after the two Continue clicks.
            Assert.Equal((soft + group.CollectSoftPrize, hard + group.CollectHardPrize), (bank.SoftCurrency.Amount, bank.HardCurrency.Amount));
            // The close button is taken before the unlock screen runs, so the same object can be
            // checked while it is hidden and again when it shows.
            GameObject close = MoshlingCollectionRoot.Instance._MoshlingTreehouseUI._CloseButton_Portrait;
            Assert.True(game.RunUntil(() => MoshlingUnlockRoot.Instance != null && MoshlingUnlockRoot.Instance.gameObject.activeSelf, 30), game.Log);
            Assert.False(close.activeInHierarchy);
            Assert.True(game.RunUntil(() => !MoshlingUnlockRoot.Instance.gameObject.activeSelf && close.activeInHierarchy, 10), game.Log);
            game.Do("click _MoshlingTreehouseUI/_CloseButton_Portrait");
            Assert.True(game.RunUntil(() => Application.loadedLevelName == "Area1", 30), game.Log);
        }
    }

    [Fact]
    public void AnIdleBoardPulsesAPossibleMatchUntilAMoveIsMade() {
        using (GameSession game = StartLevel("001")) {
            // No gem is scaled up when the board is first ready.
            Assert.All(M3.GameView.BoardView.GemViews, g => Assert.True(g.scale < 1.05f));
            Assert.True(game.RunUntil(() => M3.GameView.BoardView.GemViews.Any(g => g.scale > 1.05f), 20), game.Log);
            // The pulsing gems are the gems of a possible match.
            var pulsing = Enumerable.Range(0, 64).Select(i => new Vector2Int(i % 8, i / 8)).Where(p => M3.GameView.BoardView.GetGemViewAtGridPosition(p).scale > 1.05f).ToList();
            Assert.Contains(Model.Board.PossibleMatches, pm => pm.AllGems.Count == pulsing.Count && pm.AllGems.All(g => pulsing.Contains(g.Position)));
            // A swap drops the pulse, and the next hint waits for the board to stay still again.
            PossibleMatchInfo m = Model.Board.PossibleMatches.First();
            // The swap goes straight to the model interface, without a drag.
            M3.ModelInterface.SwapGem(m.MoveableGem.Position, m.MoveableGem.Position + BoardUtils.GetOffsetFromDirection(m.Direction));
            // A condition that is never true, used to run 0.3 seconds of frames; the result is
            // ignored.
            game.RunUntil(() => false, 0.3f);
            Assert.False(game.RunUntil(() => M3.GameView.BoardView.GemViews.Any(g => g.scale > 1.05f), 4), game.Log);
        }
    }

    [Fact]
    public void AMoveThatLeavesNoMoveShowsTheOwlReshuffleAndPlayGoesOn() {
        using (GameSession game = BootPortrait()) {
            // Level 001 with a board of no line of three but one move, whose refill (seed 1) leaves no move.
            LevelDescription level = (LevelDescription)LevelDescriptionUtils.ConstructCorrectLevelDescription("001");
            // Each entry is NORMAL shifted left 4 bits, ORed with a colour from 1 to 5. For cell
            // (x, y) the colour is (x + 2y) % 5 + 1, except index 2, which is set to 4. Row 0
            // comes out as 1, 2, 4, 4, 5, 1, 2, 3, and index 8 at (0, 1) gets 3.
            level.GemData = Enumerable.Range(0, 64).Select(i => ((int)GemType.NORMAL << 4) | (i == 2 ? 4 : (i % 8 + 2 * (i / 8)) % 5 + 1)).ToArray();
            level.RandomSeed = 1;
            // The same steps as PlayLevel and LoadLevel, except that the edited description goes
            // to the Game scene instead of a fresh one built from the id.
            foreach (TutorialData.TutorialDataTrigger trigger in TutorialData.TriggerValues) TutorialManager.Instance.SetTutorialComplete("001", trigger);
            MapProgressController.Instance.CurrentLevelID = "001";
            SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance.DownloadAndLoadScene("Game", new MenuToGameExchangeData(level), true, () => { });
            Assert.True(game.RunUntil(() => M3 != null && M3.GameView != null && GameTouchManager.Instance.IsHandlingTouches && !M3.IsAnimatingBoard), game.Log);
            // Single throws unless the board lists exactly one possible match, so it also checks
            // the board was built as intended.
            PossibleMatchInfo m = Model.Board.PossibleMatches.Single();
            Vector2 a = ScreenOf(m.MoveableGem.Position), b = ScreenOf(m.MoveableGem.Position + BoardUtils.GetOffsetFromDirection(m.Direction));
            game.Do(FormattableString.Invariant($"drag {a.x} {a.y} {b.x} {b.y}"));
            // The reshuffle notice is found by the localisation key on its HUD label.
            Assert.True(game.RunUntil(() => GameVisuals.Instance._GameHUD._ReshuffleMessageHUDUI._ReshuffleMessage.locaKey == "HUD_RESHUFFLE_MESSAGE", 10), game.Log);
            // Play goes on when touch is back, the board is still, and the reshuffled board has at
            // least one possible match.
            Assert.True(game.RunUntil(() => GameTouchManager.Instance.IsHandlingTouches && !M3.IsAnimatingBoard && Model.Board.PossibleMatches.Any(), 20), game.Log);
        }
    }
}
