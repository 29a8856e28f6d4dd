using System;
using System.Collections.Generic;
using System.Linq;
using CommonTypes;
using Match3;
using Xunit;

// The match-3 model without views: levels built from a LevelDescription, played through
// ModelInterface (single-threaded: actions run at once, their frames arrive on the next Update).
// The game is booted first: the model reads the version and the level data as the program has them.
public class Match3ModelTests {
    static GameSession Boot() {
        GameSession game = new GameSession();
        game.Start();
        Assert.True(game.RunUntil(() => UnityEngine.Application.loadedLevelName == "MainMenu"), game.Log);
        return game;
    }

    sealed class Run {
        public ModelInterface Mi;
        public List<ModelChangedEvent> Events = new List<ModelChangedEvent>();
        public Run(LevelDescription level, int seed) {
            Mi = new ModelInterface(level, false, false, seed);
            Mi.EventHub.ModelChangedEventDelegate += e => Events.Add(e);
            Mi.Update(0f);
            Mi.ResolveBoard();
            Mi.Update(0.1f);
        }
        public Game State { get { return Mi.GetClonedGameState(); } }
        public int Score { get { return State.Players[0].ScoreController.TotalScore; } }
        public Gem GemAt(int x, int y) { return State.Board.BoardState.GetTileAt(new Vector2Int(x, y)).Gem; }
        public GameEndedEvent End { get { return Events.OfType<GameEndedEvent>().FirstOrDefault(); } }
        public void Swap(int x1, int y1, int x2, int y2) { Events.Clear(); Mi.SwapGem(new Vector2Int(x1, y1), new Vector2Int(x2, y2)); Mi.Update(0.1f); }
        public bool PlayOneMove() {
            PossibleMatchInfo m = State.Board.PossibleMatches.FirstOrDefault();
            if (m == null) return false;
            Vector2Int from = m.MoveableGem.Position;
            Mi.SwapGem(from, from + BoardUtils.GetOffsetFromDirection(m.Direction));
            Mi.Update(0.1f);
            return true;
        }
        public IEnumerable<GemType> Types { get { return State.Board.BoardState.Where(t => t.HasGem).Select(t => t.Gem.Type); } }
    }

    static LevelDescription Shipped(string id) { return (LevelDescription)LevelDescriptionUtils.ConstructCorrectLevelDescription(id); }

    // An 8 x 8 score level of level 001's tiles whose gems are given row by row (top row first):
    // '1'-'5' a normal gem of that colour, 'H'/'V' a horizontal/vertical clearer and 'A' an area gem
    // of colour 1, 'N' a nuke; every other cell has colour (x + 2y) % 5 + 1, which makes no line of three.
    static LevelDescription Board(params string[] rows) {
        LevelDescription level = Shipped("001");
        LevelDescription ld = new LevelDescription { UniqueLevelName = "T", LevelMode = LevelDescription.LevelModeType.Score, LimiterType = LevelDescription.LevelLimiterType.Turns,
            LimiterValue = 20, LevelSize = new Size2DInt(8, 8), LevelTileData = level.LevelTileData, NumberOfGemColoursAvalable = 5, ScoreTarget = 1000000 };
        ld.GemData = new int[64];
        for (int y = 0; y < 8; y++)
            for (int x = 0; x < 8; x++) {
                char c = y < rows.Length && x < rows[y].Length ? rows[y][x] : '.';
                GemType type = c == 'H' ? GemType.HORIZONTAL_CLEARER : c == 'V' ? GemType.VERTICAL_CLEARER : c == 'A' ? GemType.AREA : c == 'N' ? GemType.NUKE : GemType.NORMAL;
                int colour = char.IsDigit(c) ? c - '0' : c == '.' ? (x + 2 * y) % 5 + 1 : type == GemType.NUKE ? (int)GemColor.NOT_APPLICABLE : 1;
                ld.GemData[y * 8 + x] = ((int)type << 4) | colour;
            }
        return ld;
    }

    [Fact]
    public void EveryShippedModeAndTheBossLevelPlayToAnEndTheirRulesGive() {
        using (Boot()) {
            foreach (string id in new[] { "001", "002", "003", "004", "005", "006", "007", "008" }) {
                LevelDescription level = Shipped(id);
                Run run = new Run(level, 7);
                int moves = 0;
                while (run.End == null && moves < 300 && run.PlayOneMove()) moves++;
                GameEndedEvent end = run.End;
                Assert.True(end != null, id + " did not end after " + moves + " moves");
                if (end.WinningPlayer == null) {
                    Assert.Equal(GameEndedEvent.FailureType.OutOfMoves, end.Failure);
                    Assert.Equal((int)level.LimiterValue, moves);
                } else if (level.LevelMode == LevelDescription.LevelModeType.Score) {
                    Assert.True(run.Score >= level.ScoreTarget, id);
                }
                Assert.True(moves <= level.LimiterValue, id);
            }
            // The boss level restored from a copy, as the automated playback does, still takes a shield.
            Run boss = new Run(Shipped("008"), 7);
            boss.Mi.RestoreGameState(boss.State);
            boss.Mi.ActivateShield(1);
            Assert.True(boss.PlayOneMove());
            Assert.Contains(boss.Events, e => e is ShieldDeflectEvent);
        }
    }

    [Fact]
    public void LinesOfThreeFourAndFiveAndLAndTShapesMakeTheirGems() {
        using (Boot()) {
            // A line of three: no special gem, 100 points.
            Run three = new Run(Board("..", "..", "..", "..", "..", "112", "..1"), 1);
            three.Swap(2, 5, 2, 6);
            Assert.Contains(three.Events.OfType<GemsMatchedEvent>(), e => e.MatchType == MatchInfo.MatchType.LINE && e.Gems.Count == 3);
            // A line of four: a clearer.
            Run four = new Run(Board("..", "..", "..", "..", "..", "1121", "..1"), 1);
            four.Swap(2, 5, 2, 6);
            Assert.Contains(four.Events.OfType<GemsMatchedEvent>(), e => e.Gems.Count == 4);
            Assert.Contains(four.Types, t => t == GemType.HORIZONTAL_CLEARER || t == GemType.VERTICAL_CLEARER);
            // A line of five: a nuke.
            Run five = new Run(Board("..", "..", "..", "..", "..", "112113", "..1"), 1);
            five.Swap(2, 5, 2, 6);
            Assert.Contains(five.Events.OfType<GemsMatchedEvent>(), e => e.Gems.Count == 5);
            Assert.Contains(GemType.NUKE, five.Types);
            // An L and a T: an area gem.
            Run l = new Run(Board("..", "..", "..", "1", "1", "211", "1"), 1);
            l.Swap(0, 5, 0, 6);
            Run tee = new Run(Board("..", "..", "..", ".3", ".3", "323", ".3"), 1);
            tee.Swap(1, 5, 1, 6);
            foreach (Run r in new[] { l, tee }) {
                Assert.Contains(r.Events.OfType<GemsMatchedEvent>(), e => e.MatchType == MatchInfo.MatchType.L_SHAPE || e.MatchType == MatchInfo.MatchType.T_SHAPE);
                Assert.Contains(GemType.AREA, r.Types);
            }
        }
    }

    [Fact]
    public void AMatchCascadesRefillsTheBoardAndScores() {
        using (Boot()) {
            Run run = new Run(Board("..", "..", "..", "..", "..", "112", "..1"), 3);
            run.Swap(2, 5, 2, 6);
            Assert.True(run.State.Board.BoardState.All(tile => !tile.CanHoldGems || tile.HasGem));
            Assert.Contains(run.Events, e => e is GemSpawnedEvent);
            // 100 for a line of three, plus whatever the cascade after it matched.
            Assert.True(run.Score >= 100 && run.Score == run.Events.OfType<ScoreChangedEvent>().Last().TotalScore);
        }
    }

    [Fact]
    public void SpecialGemsClearWhatTheyShouldAndSwapCombosScore() {
        using (Boot()) {
            // A horizontal clearer matched clears its row: the activation is announced and scores 250.
            Run line = new Run(Board("..", "..", "..", "..", "..", "1H2", "..1"), 1);
            line.Swap(2, 5, 2, 6);
            Assert.Contains(line.Events.OfType<SpecialGemActivatedEvent>(), e => e.GemInfo.Type == GemType.HORIZONTAL_CLEARER);
            Assert.True(line.Events.OfType<GemRemovedEvent>().Count(e => e.GemPosition.y == 5) >= 8, string.Join(" ", line.Events.OfType<GemRemovedEvent>().Select(e => e.GemPosition + ":" + e.Cause)));
            Assert.True(line.Score >= 100 + 250);
            // Two clearers swapped together: the line + line combo (750) clears a row and a column.
            Run combo = new Run(Board("..", "..", "..", "..", "..", "..HV"), 1);
            combo.Swap(2, 5, 3, 5);
            Assert.NotEmpty(combo.Events.OfType<SpecialGemActivatedEvent>());
            Assert.True(combo.Events.OfType<GemRemovedEvent>().Count() >= 8 + 7);
            Assert.True(combo.Score >= 750);
            // A nuke swapped with a gem clears every gem of that gem's colour.
            Run nuke = new Run(Board("..", "..", "..", "..", "..", "..N2"), 1);
            int twos = nuke.State.Board.BoardState.Count(tile => tile.HasGem && tile.Gem.Color == GemColor.COLOR_2);
            nuke.Swap(2, 5, 3, 5);
            Assert.True(nuke.Events.OfType<GemRemovedEvent>().Count() >= twos);
            Assert.Contains(nuke.Events.OfType<SpecialGemActivatedEvent>(), e => e.GemInfo.Type == GemType.NUKE);
        }
    }

    [Fact]
    public void TurnAndTimeLimitsEndTheLevelAndExtraTurnsContinueIt() {
        using (Boot()) {
            LevelDescription turns = Board();
            turns.LimiterValue = 2;
            Run t = new Run(turns, 1);
            Assert.True(t.PlayOneMove() && t.End == null);
            Assert.True(t.PlayOneMove());
            t.Mi.Update(0.1f);
            Assert.Equal(GameEndedEvent.FailureType.OutOfMoves, t.End.Failure);
            // Turns bought after the loss let the level go on (a play-on).
            t.Mi.AwardExtraTurns(3);
            t.Mi.Update(0.1f);
            t.Events.Clear();
            Assert.True(t.PlayOneMove() && t.End == null);
            LevelDescription time = Board();
            time.LimiterType = LevelDescription.LevelLimiterType.Time;
            time.LimiterValue = 3;
            Run s = new Run(time, 1);
            for (int i = 0; i < 20 && s.End == null; i++) s.Mi.Update(0.25f);
            Assert.Null(s.End);
            for (int i = 0; i < 30; i++) s.Mi.Update(0.25f);
            // Out of time, the level ends when the turn under way completes.
            Assert.Equal(0f, s.Mi.LevelTimeRemaining);
            Assert.True(s.PlayOneMove());
            s.Mi.Update(0.1f);
            Assert.Equal(GameEndedEvent.FailureType.OutOfTime, s.End.Failure);
        }
    }

    [Fact]
    public void ABoardWithNoMoveIsReshuffledAndBoostsChangeTheBoard() {
        using (Boot()) {
            Run run = new Run(Board(), 5);
            // The pattern board has no move: it is reshuffled until one exists.
            Assert.Contains(run.Events.OfType<BoardReshuffledEvent>(), e => e.ShuffleReason == BoardReshuffledEvent.ReasonForReshuffle.NO_VALID_MOVES);
            Assert.NotEmpty(run.State.Board.PossibleMatches);
            // A board whose gems are all frozen has none to shuffle: the reshuffle reports failure.
            LevelDescription iced = Board();
            iced.LevelTileData = iced.LevelTileData.Select(t => t | (int)TileType.FROZEN).ToArray();
            Assert.Contains(new Run(iced, 5).Events, e => e is BoardReshuffleFailedEvent);
            Gem before = run.GemAt(4, 4);
            run.Mi.UseHammerBoost(new Vector2Int(4, 4), 1);
            run.Mi.Update(0.1f);
            Assert.NotEqual(before.Id, run.GemAt(4, 4).Id);
            Gem a = run.GemAt(0, 7), b = run.GemAt(7, 0);
            run.Mi.TeleportGems(new Vector2Int(0, 7), new Vector2Int(7, 0));
            run.Mi.Update(0.1f);
            Assert.True(run.GemAt(7, 0).Id == a.Id || run.GemAt(0, 7).Id == b.Id);
            run.Mi.LockTile(new Vector2Int(3, 3), 2);
            run.Mi.Update(0.1f);
            Assert.Contains(run.State.Board.BoardState.LockedTiles.Keys, tile => tile.Position.Equals(new Vector2Int(3, 3)));
            string layout = string.Join(",", run.State.Board.BoardState.Select(tile => tile.HasGem ? tile.Gem.Id : 0));
            run.Mi.ReshuffleBoard();
            run.Mi.Update(0.1f);
            Assert.Contains(run.Events, e => e is BoardReshuffledEvent);
            Assert.NotEqual(layout, string.Join(",", run.State.Board.BoardState.Select(tile => tile.HasGem ? tile.Gem.Id : 0)));
            float turns = run.Mi.LevelTurnsRemaining;
            run.Mi.AwardExtraTurns(5);
            run.Mi.Update(0.1f);
            Assert.Equal(turns + 5, run.Mi.LevelTurnsRemaining);
            // The in-game extra moves boost hands its completion the source it was used from.
            BoostManager.BoostSource source = BoostManager.BoostSource.game;
            new InGameExtraMovesBoost().Activate(run.Mi, BoostManager.BoostSource.hint, (boost, used) => source = ((Boost)boost).GetBoostSource());
            Assert.Equal(BoostManager.BoostSource.hint, source);
        }
    }

    [Fact]
    public void ARecordingReplaysToTheSameBoard() {
        using (Boot()) {
            Run run = new Run(Shipped("001"), 42);
            for (int i = 0; i < 6; i++) Assert.True(run.PlayOneMove());
            Recording.RecordingData data = run.Mi.GetClonedGameRecording().RecordedData;
            Run replay = new Run(Shipped("001"), data.LevelSeed);
            foreach (Recording.ActionDescription action in data.ActionDescriptions) {
                Recording.MovementAction move = action.AttemptedAction as Recording.MovementAction;
                if (move == null) continue;
                replay.Mi.SwapGem(new Vector2Int(move.FromX, move.FromY), new Vector2Int(move.ToX, move.ToY));
                replay.Mi.Update(0.1f);
            }
            Func<Run, string> board = r => string.Join(",", r.State.Board.BoardState.Select(tile => tile.HasGem ? tile.Gem.Type + ":" + tile.Gem.Color : "-"));
            Assert.Equal(board(run), board(replay));
            Assert.Equal(run.Score, replay.Score);
        }
    }
}
