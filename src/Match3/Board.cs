/*
 * Runs the turn rules of a match-3 board on top of a shared BoardState: player swaps, boosts
 * (teleport, tile lock, hammer, shuffle), and the after-turn steps that move glumps, spawn glumps,
 * advance a conveyor belt, spread creep and count down locked tiles. Each step changes the
 * BoardState, then reports its changes through the EventHub, mostly with EmitEventAndEndFrame, so
 * listeners see one frame per step. Cascades are handed to short-lived BoardResolver and Swapper
 * instances built from the same state, factory, spawner, hub and Random. After a change,
 * EmitPossibleMatchesAndReshuffleIfNecessary refreshes the cached possible matches and reshuffles
 * when none remain. Player and boost actions go to the Recording, and Board's own chance-based
 * choices draw from the injected Random, so the order of draws shapes every later outcome.
 */
using CommonTypes;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Match3
{
    /// <summary>
    /// The BoardState passed in is handed to every Swapper, BoardResolver, reshuffler and
    /// controller this class creates, and their edits to it are what the later steps of a turn
    /// read.
    /// </summary>
    public class Board
    {
        #region Public Mutators

        public BoardState BoardState => _boardState;
        public bool ReshufflingEnabled { get; set; }
        public PossibleMatches PossibleMatches => _possibleMatches;
        /// <summary>
        /// Filters lazily, so each enumeration re-reads the current board; a tile counts only when
        /// it can hold gems, holds one, and GemUtils reports its type as matchable.
        /// </summary>
        public IEnumerable<Tile> TilesWithMatchableGems => _boardState.Where(tile => tile.CanHoldGems && tile.HasGem && GemUtils.IsMatchableGem(tile.Gem.Type));
        public EventHub EventHub => _eventHub;

        #endregion Public Mutators

        #region Constructors

        /// <summary>
        /// Used by Clone, which then assigns the fields itself; it runs none of the setup the
        /// public constructor does.
        /// </summary>
        protected Board()
        {
        }

        /// <param name="random">THe seed should be the guid from this Match of the game. We need a seed so that the random numbers are predictable given the same input. This is for replays and for the server to verify matches. We cannot use guids allowed those are random, and the server needs to be able to generate the exact same random values</param>
        public Board(BoardState boardState, LevelDescription levelDescription, Random random, IGemFactory gemFactory, GemSpawner gemSpawner, EventHub eventHub, Recording.Recording recording)
        {
            _recording = recording;
            _eventHub = eventHub;
            _levelDescription = levelDescription;
            _boardState = boardState;
            ReshufflingEnabled = true;
            _random = random;
            _gemFactory = gemFactory;
            _gemSpawner = gemSpawner;
            // Fresh lock and pending-glump collections are put on the shared state before the
            // initializer runs, so the board starts with no locked tiles and no telegraphed glump
            // spawns.
            _boardState.LockedTiles = new Dictionary<Tile, int>();
            _boardState.GlumpSpawnTilesAboutToSpawn = new List<Tile>();
            // Relative weights for the glump type chosen in SpawnGlumps; they need not sum to 1,
            // because the pick scales a random float by their total.
            _glumpSpawnWeights = new Dictionary<GemType, float>()
            {
                { GemType.GLUMP, _levelDescription.OneLifeSpawnWeight },
                { GemType.GLUMP_2_LIVES, _levelDescription.TwoLifeSpawnWeight },
                { GemType.GLUMP_3_LIVES, _levelDescription.ThreeLifeSpawnWeight },
                { GemType.GLUMP_4_LIVES, _levelDescription.FourLifeSpawnWeight }
            };
            // Created before initialization but only filled by Update after BoardInitializer has
            // placed the gems.
            _possibleMatches = new PossibleMatches(_boardState, _eventHub);
            //Object Creation
            var initializer = new BoardInitializer(boardState, gemFactory, gemSpawner, eventHub);
            initializer.Initialize(levelDescription);
            _possibleMatches.Update();
            // A freshly initialized board with no legal move is reshuffled at once; otherwise the
            // current set of moves is announced.
            if (_possibleMatches.Any() == false)
            {
                BoardReshuffler.ReshuffleGemsUntilAMatchExists(_random, _boardState, _possibleMatches, _eventHub, _gemFactory, false, BoardReshuffledEvent.ReasonForReshuffle.NO_VALID_MOVES, false);
            }
            else
            {
                _possibleMatches.EmitNewPossibleMatchesEvent();
            }
            // BoardInitializedEvent closes the constructor's work, after the possible matches or
            // the reshuffle.
            eventHub.EmitEventAndEndFrame(new BoardInitializedEvent(), 2);
        }

        #endregion Constructors

        /// <summary>
        /// Builds a second Board around a caller-supplied BoardState and fresh collaborators
        /// without running BoardInitializer; the possible-match cache is cloned onto the new state
        /// and hub rather than rebuilt.
        /// </summary>
        public Board Clone(BoardState boardState, Random newRandom, EventHub newEventHub, Recording.Recording newRecorder, IGemFactory newGemFactory, GemSpawner newGemSpawner, LevelDescription levelDescription)
        {
            var clonedBoard = new Board();
            clonedBoard._random = newRandom;
            clonedBoard._recording = newRecorder;
            clonedBoard._eventHub = newEventHub;
            clonedBoard._boardState = boardState;
            clonedBoard._levelDescription = levelDescription;
            clonedBoard.ReshufflingEnabled = true;
            clonedBoard._gemFactory = newGemFactory;
            clonedBoard._gemSpawner = newGemSpawner;
            // Carrying _initialResolve over means a clone of a board whose first ResolveBoard has
            // already run will not emit InitialResolveBoardCompleteEvent again.
            clonedBoard._initialResolve = _initialResolve;

            clonedBoard._possibleMatches = _possibleMatches.Clone(clonedBoard._boardState, clonedBoard._eventHub);
            // ReshufflingEnabled was set true just above, so this reshuffle runs on every clone.
            if (clonedBoard.ReshufflingEnabled)
            {
                BoardReshuffler.ReshuffleGemsUntilAMatchExists(_random, clonedBoard._boardState, clonedBoard._possibleMatches, clonedBoard._eventHub, clonedBoard._gemFactory, false, BoardReshuffledEvent.ReasonForReshuffle.NO_VALID_MOVES, true);
            }
            return clonedBoard;
        }

        #region Swap

        /// <summary>
        /// Boost version of a swap: on success it refreshes possible matches and optionally
        /// snapshots the board, but unlike Swap it runs none of the turn steps (glumps, conveyor,
        /// creep, lock countdown) and emits no TurnCompleteEvent.
        /// </summary>
        public void TeleportSwap(Vector2Int position1, Vector2Int position2)
        {
            // Recorded before the attempt, so failed teleports are recorded too.
            _recording.AddBoostUsage(typeof(TeleportBoost), position1, position2);
            var swapper = new Swapper(_boardState, _gemFactory, _gemSpawner, _eventHub, _random);
            EmitTeleportBoostAboutToBeUsed(true);
            var successfulTeleport = swapper.PerformSwap(position1, position2, true, true);

            if (successfulTeleport)
            {
                EmitPossibleMatchesAndReshuffleIfNecessary();
                _eventHub.EmitEventAndEndFrame(new HomeGemCouldMoveEvent(), 2);
                EmitTeleportBoostUsedEvent(true);
                if (_recording.ShouldSaveBoardState)
                {
                    BoardState.RecordData(_recording);
                }
            }
            else
            {
                EmitTeleportBoostUsedEvent(false);
            }
        }

        /// <summary>
        /// Sets or raises the lock count on a tile. The boost only succeeds when the tile is
        /// unlocked or the new count is higher: with a tile locked at 2, a request of 3 sets it to
        /// 3, while a request of 2 or 1 fails and leaves 2. The usage is recorded before that
        /// check, and locks are counted down in ProcessLockedTiles after each successful Swap.
        /// </summary>
        public void LockTile(Vector2Int position, int lockCount)
        {
            _recording.AddBoostUsage(typeof(LockTileBoost), position, new Vector2Int(), lockCount);
            var tile = BoardState.GetTileAt(position);
            if (BoardState.LockedTiles.ContainsKey(tile) == false || BoardState.LockedTiles[tile] < lockCount)
            {
                EmitLockTileBoostAboutToBeUsed(true);
                if (BoardState.LockedTiles.ContainsKey(tile) == false)
                {
                    BoardState.LockedTiles.Add(tile, lockCount);
                }
                else
                {
                    BoardState.LockedTiles[tile] = lockCount;
                }
                _eventHub.EmitEventAndEndFrame(new LockTileEvent(tile, lockCount), 2);

                // Locking a spawner cancels a glump spawn already telegraphed for it; SpawnGlumps
                // also refuses to telegraph new spawns on locked tiles.
                if (BoardState.GlumpSpawnTilesAboutToSpawn.Contains(tile))
                {
                    BoardState.GlumpSpawnTilesAboutToSpawn.Remove(tile);
                }
                EmitLockTileBoostUsedEvent(true, position);
            }
            else
            {
                EmitLockTileBoostAboutToBeUsed(false);
                EmitLockTileBoostUsedEvent(false, position);
            }
        }

        /// <summary>
        /// Decrements every lock once per turn and emits the new count for each tile; tiles that
        /// reach 0 are dropped from LockedTiles. A lock set to 3 is therefore removed after the
        /// third successful swap.
        /// </summary>
        private void ProcessLockedTiles()
        {
            // Keys are copied first because the loop writes through the dictionary indexer, and
            // finished locks are removed in a second pass instead of while iterating.
            var lockedTiles = new List<Tile>(BoardState.LockedTiles.Keys);
            var tilesToUnlock = new List<Tile>();
            foreach (var tile in lockedTiles)
            {
                BoardState.LockedTiles[tile]--;
                if (BoardState.LockedTiles[tile] == 0)
                {
                    tilesToUnlock.Add(tile);
                }
                // Emitted for every locked tile, including those that just reached 0, so listeners
                // see the final 0 before the entry disappears.
                _eventHub.EmitEventAndEndFrame(new LockedTileUpdateEvent(tile, BoardState.LockedTiles[tile]), 2);
            }
            foreach (var tile in tilesToUnlock)
            {
                BoardState.LockedTiles.Remove(tile);
            }
        }

        /// <summary>
        /// Swap driven by game logic rather than the player, used for glump steps and home-target
        /// moves. It records nothing and, only on success, emits HomeGemCouldMoveEvent then
        /// SwapCompleteEvent; the return value tells callers whether the board changed.
        /// </summary>
        private bool AutomaticSwap(Vector2Int position1, Vector2Int position2)
        {
            bool result = false;
            var swapper = new Swapper(_boardState, _gemFactory, _gemSpawner, _eventHub, _random);
            if (swapper.PerformSwap(position1, position2, true, false))
            {
                result = true;
                _eventHub.EmitEventAndEndFrame(new HomeGemCouldMoveEvent(), 2);
                _eventHub.EmitEventAndEndFrame(new SwapCompleteEvent(), 2);
            }
            return result;
        }

        /// <summary>
        /// Player move and the whole turn that follows it. The attempt is recorded first, even if
        /// invalid. After a successful swap the order is: glumps step toward the home target,
        /// telegraphed glump spawns resolve and new ones are telegraphed, the conveyor belt
        /// advances, creep spreads unless some creep was destroyed this turn, possible matches
        /// refresh, locks count down, and TurnCompleteEvent ends the turn. A failed swap skips all
        /// of that.
        /// </summary>
        public void Swap(Vector2Int position1, Vector2Int position2)
        {
            _recording.AddAttemptedMovement(position1, position2);

            // The watcher listens to model events from the swap onward; leaving the using block
            // detaches its handler before SwapCompleteEvent is sent.
            using (var creepWatcher = new CreepWatcher(_eventHub))
            {
                var swapper = new Swapper(_boardState, _gemFactory, _gemSpawner, _eventHub, _random);
                if (swapper.PerformSwap(position1, position2, false, false))
                {
                    _eventHub.EmitEventAndEndFrame(new HomeGemCouldMoveEvent(), 2);
                    ProgressGlumpsNow();
                    SpawnGlumps();
                    _eventHub.EmitEventAndEndFrame(new HomeGemCouldMoveEvent(), 2);
                    ProcessConveyorBelt();

                    // Removing any CREEP gem during this turn's swap, glump or conveyor steps
                    // suppresses creep growth for the turn.
                    if (!creepWatcher.CreepWasDestroyed)
                    {
                        ProgressCreep();
                    }
                    EmitPossibleMatchesAndReshuffleIfNecessary();
                    ProcessLockedTiles();
                    EmitEndTurnFrame();
                }
            }

            // Emitted whether or not the swap succeeded, so every attempt gets a closing event.
            _eventHub.EmitEventAndEndFrame(new SwapCompleteEvent(), 2);
        }

        /// <summary>
        /// Scoped listener on EventHub.ModelChangedEventDelegate that latches true on the first
        /// GemRemovedEvent whose removed gem is CREEP; removing a CREEP_SPAWNER does not set it. It
        /// must be disposed, or the hub's delegate keeps a reference to it and keeps calling it.
        /// </summary>
        private class CreepWatcher : IDisposable
        {
            public CreepWatcher(EventHub eventHub)
            {
                _eventHub = eventHub;
                eventHub.ModelChangedEventDelegate += ModelChanged;
            }

            public bool CreepWasDestroyed { get; private set; }

            void ModelChanged(ModelChangedEvent modelChangedEvent)
            {
                // Once set, the flag never resets, so later events are ignored.
                if (CreepWasDestroyed)
                    return;

                var gemRemovedEvent = modelChangedEvent as GemRemovedEvent;
                if (gemRemovedEvent != null && gemRemovedEvent.RemovedGemInfo.Type == GemType.CREEP)
                {
                    CreepWasDestroyed = true;
                }
            }

            public void Dispose()
            {
                _eventHub.ModelChangedEventDelegate -= ModelChanged;
            }

            private EventHub _eventHub;
        }

        /// <summary>
        /// Spreads creep by at most one tile per call. Sources are creep and creep-spawner tiles
        /// that are visible, not frozen and not locked; targets are their neighbours that can hold
        /// gems and do not already hold creep or a spawner. One target is chosen at random: a gem
        /// on it is replaced by creep, and an empty tile gets creep spawned on it.
        /// </summary>
        private void ProgressCreep()
        {

            var creepTiles = _boardState.VisibleTiles.Where(tile =>
                tile.HasGem && (tile.Gem.Type == GemType.CREEP || tile.Gem.Type == GemType.CREEP_SPAWNER) &&
                TileUtil.IsFrozen(tile.Type) == false && !_boardState.LockedTiles.ContainsKey(tile)).ToList();
            // Both early returns happen before the random draw, so the Random only advances when
            // creep can actually spread.
            if (creepTiles.Count == 0)
            {
                return;
            }

            //Every gem adjacent to a creep gem that does not have a creep or creep spawner on it, can receive a creep on it
            Tile[] newCreepUnderTile = _boardState.GetAdjacentTilesForCollectionOfTiles(creepTiles).Where(tile => tile.CanHoldGems && (tile.Gem == null || tile.Gem.Type != GemType.CREEP && tile.Gem.Type != GemType.CREEP_SPAWNER)).ToArray();
            if (newCreepUnderTile.Length == 0)
            {
                return;
            }

            //creep spawns on top of a random gem out of the previously selected adjacent tiles
            int randomCreepPosition = _random.GetNextInt(0, newCreepUnderTile.Length);
            // GetNextInt(0, Length) must exclude its upper bound for this index to stay inside the
            // array; with 4 targets the pick is one of indices 0 to 3.
            var selectedTile = newCreepUnderTile[randomCreepPosition];

            //Check if creeped tile has at least one more adjacent tile also creeped
            var anotherCreepTile =
                _boardState.GetAdjacentTilesForCollectionOfTiles(new[] { selectedTile }).Where(
                    tile => tile.Gem != null && (tile.Gem.Type == GemType.CREEP || tile.Gem.Type == GemType.CREEP_SPAWNER)).ToArray();

            bool destroyableGemOnTile = selectedTile.Gem != null;
            var creepGem = _gemFactory.CreateGem(GemType.CREEP, GemColor.NOT_APPLICABLE);

            if (destroyableGemOnTile)
            {
                var removedGem = selectedTile.Gem;
                selectedTile.Gem = creepGem;
                var gemReplacedEvent = new GemReplacedEvent(removedGem, selectedTile.Gem, GemReplacedEvent.CauseOfReplacement.CreepInvasion, selectedTile.Position, true);

                // The first neighbouring creep or spawner, when there is one, is attached to the
                // replace event as the source of the replacement.
                if (anotherCreepTile != null && anotherCreepTile.Length > 0 && anotherCreepTile[0].Gem != null)
                {
                    gemReplacedEvent.SourceOfReplacementPosition = new GemInfo(anotherCreepTile[0].Gem);
                }
                _eventHub.EmitEvent(gemReplacedEvent);
                // A gem covered by creep counts as removed, so the dirt-fringe update runs for it;
                // an empty tile skips this.
                Swapper.UpdateDirtFringeOnGemRemoved(removedGem, _eventHub);
            }
            else
            {
                //Spawn the creep if there is no regular gem
                selectedTile.Gem = creepGem;
                _eventHub.EmitEvent(new GemSpawnedEvent(selectedTile.Gem, selectedTile.Position, GemSpawnedEvent.CauseOfSpawn.SpecialGem));
            }

            // One frame holds the whole creep step, whichever branch ran.
            _eventHub.EndFrame(null, 2);
        }

        /// <summary>
        /// Moves each glump one step along the shortest path to the home victory gem. Stepping onto
        /// the victory gem's tile is a capture: the glump is stored in GlumpWhoDestroyedMoshling
        /// and moves destructively. A glump standing on a spawner also moves destructively, and any
        /// other glump trades places through AutomaticSwap. Frozen or trapped glumps, and steps
        /// onto an empty tile or a GLUMP gem, are skipped. Nothing happens without a
        /// HomeVictoryGem.
        /// </summary>
        private void ProgressGlumpsNow()
        {
            var glumps = _boardState.Where(tile => tile.HasGem && GemUtils.IsGlumpGem(tile.Gem.Type)).Select(tile => (GlumpGem)tile.Gem).ToList();

            var victoryGem = _boardState.HomeVictoryGem;
            if (victoryGem == null)
            {
                return;
            }

            // Holds the glumps not yet handled in this call. A glump leaves it once it has tried a
            // step, so it moves at most once; blocked glumps stay and are retried.
            var movedGlumps = new List<GlumpGem>(glumps);
            var changedBoard = false;
            // Up to one pass per glump: a glump blocked in one pass may get through in a later
            // pass after others moved out of its way. With three glumps where the first is blocked
            // only by the second, pass 1 moves the second and third and pass 2 moves the first.
            for (int x = movedGlumps.Count; movedGlumps.Count > 0 && x > 0; x--)
            {
                foreach (var glumpGem in glumps)
                {
                    // Once the victory gem has no tile, as after a capture, the method returns at
                    // once and skips the refresh below.
                    if (victoryGem.Tile == null)
                    {
                        return;
                    }

                    if (movedGlumps.Contains(glumpGem) == false)
                    {
                        continue;
                    }

                    if (glumpGem.Tile != null && (TileUtil.IsFrozen(glumpGem.Tile.Type) || TileUtil.IsTrapped(glumpGem.Tile.Type)))
                    {
                        continue;
                    }

                    var path = PathFinder.FindShortestPath(glumpGem.Tile, victoryGem.Tile);
                    // path[1] is treated as the next step; a path of one tile or none gives no
                    // step.
                    if (path.Count <= 1 || path[1].HasGem == false || path[1].Gem.Type == GemType.GLUMP)
                        continue;

                    var fromPosition = glumpGem.Tile.Position;
                    var targetPosition = victoryGem.Tile.Position;

                    // The glump is marked before DestructiveMove runs, so
                    // RemoveGlumpThatDestroyedMoshling can find it later.
                    if (path[1].Position == targetPosition)
                    {
                        _boardState.GlumpWhoDestroyedMoshling = glumpGem;
                        glumpGem.HasGlumpCapturedMoshling = true;

                        DestructiveMove(fromPosition, path[1].Position);
                        changedBoard = true;
                    }
                    else if (glumpGem.Tile.IsGlumpSpawner)
                    {
                        DestructiveMove(fromPosition, path[1].Position);
                        changedBoard = true;
                    }
                    else
                    {
                        // A failed swap still uses up this glump's step; it is removed from the
                        // list below either way.
                        if (AutomaticSwap(fromPosition, path[1].Position))
                        {
                            changedBoard = true;
                        }
                    }
                    movedGlumps.Remove(glumpGem);
                }
            }

            // Matches are refreshed once after all glump moves, not after each move.
            if (changedBoard)
            {
                EmitPossibleMatchesAndReshuffleIfNecessary();
                if (_recording.ShouldSaveBoardState)
                {
                    BoardState.RecordData(_recording);
                }
            }
        }


        /// <summary>
        /// Two phases. First, every spawner telegraphed on an earlier call that does not already
        /// hold a glump gets a glump of a weighted random type, its flag is cleared and the board
        /// is resolved. Then each unflagged spawner draws a random float and is telegraphed for a
        /// later call when the draw is at most GlumpSpawnChance and the tile is not locked. A
        /// flagged tile that still holds a glump keeps its flag and waits.
        /// </summary>
        private void SpawnGlumps()
        {
            // A copy, because tiles are removed from the shared list inside the loop.
            var glumpSpawnerTiles = new List<Tile>(BoardState.GlumpSpawnTilesAboutToSpawn);
            foreach (var glumpSpawnerTile in glumpSpawnerTiles)
            {
                var gemOnTile = glumpSpawnerTile.Gem;
                //We should let the logic be the same in Create/Replace so used the else
                if (gemOnTile == null || GemUtils.IsGlumpGem(gemOnTile.Type) == false)
                {
                    // First, calculate a random weight
                    var randomWeight = _glumpSpawnWeights.Values.Sum() * _random.GetNextFloat();

                    // Worked example with weights 1, 2, 1, 0 for one to four lives: the total is
                    // 4, a float of 0.6 gives 2.4, the running sum becomes 1 then 3, and 2.4 < 3
                    // selects GLUMP_2_LIVES. The lambda changes sum, so the pick relies on
                    // FirstOrDefault testing the entries one at a time in enumeration order and
                    // stopping at the first hit.
                    float sum = 0;
                    // Get the kvp that matches that random weight
                    KeyValuePair<GemType, float> pair =
                        _glumpSpawnWeights.FirstOrDefault(kvp => randomWeight < (sum += kvp.Value));

                    // When no entry matched, for instance when every weight is 0 so the scaled
                    // value is 0 and never below a running sum, FirstOrDefault yields the default
                    // pair and a one-life GLUMP is spawned.
                    var defaultGem = pair.Equals(default(KeyValuePair<GemType, float>));

                    var gemTypeToSpawn = defaultGem ? GemType.GLUMP : pair.Key;

                    var gemToSpawn = _gemFactory.CreateGem(gemTypeToSpawn, GemColor.RANDOM_COLOR);

                    glumpSpawnerTile.Gem = gemToSpawn;

                    if (gemOnTile == null)
                    {
                        _eventHub.EmitEventAndEndFrame(new GemSpawnedEvent(gemToSpawn, glumpSpawnerTile.Position, GemSpawnedEvent.CauseOfSpawn.SpecialSpawn), 2);
                    }
                    else
                    {
                        _eventHub.EmitEventAndEndFrame(new GemReplacedEvent(gemOnTile, gemToSpawn, GemReplacedEvent.CauseOfReplacement.GlumpSpawn, glumpSpawnerTile.Position, true), 2);
                    }
                    _boardState.GlumpSpawnTilesAboutToSpawn.Remove(glumpSpawnerTile);
                    // Resolving right after each spawn lets matches or cascades caused by the new
                    // gem settle before the next spawner is handled.
                    ResolveBoardWithoutEndingTurn();
                    _eventHub.EmitEventAndEndFrame(new GlumpSpawnerChangedEvent(glumpSpawnerTile, false), 2);
                }
            }
            //Find more tiles that will spawn a glump
            var glumpSpawnerTiles2 = _boardState.Where(tile => tile.IsGlumpSpawner).ToList();
            // This includes tiles just filled in the first phase, whose flag was removed there, so
            // a spawner can be telegraphed again in the same call.
            foreach (var glumpSpawnerTile in glumpSpawnerTiles2)
            {
                if (BoardState.GlumpSpawnTilesAboutToSpawn.Contains(glumpSpawnerTile))
                {
                    continue;
                }
                //Glump Generator Algorithm
                var nextFloat = _random.GetNextFloat();
                // A float is drawn for every unflagged spawner, locked or not, so locks do not
                // change how many draws are made. With GlumpSpawnChance 0.25, a draw of 0.2
                // telegraphs the tile and 0.3 does not.
                if (nextFloat <= _levelDescription.GlumpSpawnChance && !BoardState.LockedTiles.ContainsKey(glumpSpawnerTile))
                {
                    BoardState.GlumpSpawnTilesAboutToSpawn.Add(glumpSpawnerTile);
                    _eventHub.EmitEventAndEndFrame(new GlumpSpawnerChangedEvent(glumpSpawnerTile, true), 2);
                }
            }
        }

        /// <summary>
        /// Shifts every gem on the conveyor belt one tile along the level's ConveyorBeltPositions,
        /// in list order. The gem on the last belt tile continues one tile further in the belt's
        /// direction; if that tile is missing or cannot hold gems, the gem wraps to the first belt
        /// tile. If anything moved, the board is resolved.
        /// </summary>
        private void ProcessConveyorBelt()
        {
            var conveyorBeltPositions = _levelDescription.ConveyorBeltPositions;
            int conveyorBeltCount = conveyorBeltPositions.Count;
            var belt = new List<Tile>(conveyorBeltCount);
            var gems = new List<Gem>(conveyorBeltCount);
            bool changedSomething = false;
            // Tiles and their gems are read before anything moves, so a gem already moved forward
            // is not moved again in this call.
            for (int i = 0; i < conveyorBeltCount; i++)
            {
                belt.Insert(i, BoardState.GetTileAt(conveyorBeltPositions[i]));
                gems.Insert(i, BoardState.GetTileAt(conveyorBeltPositions[i]).Gem);
            }
            for(int i = 0; i < conveyorBeltCount; i++)
            {
                var gem = gems[i];
                if(gem == null)
                {
                    continue;
                }
                var oldTile = belt[i];
                Tile newTile = null;
                var direction = Vector2Int.Right;
                // Every tile but the last passes its gem to the next listed belt tile.
                if(i < conveyorBeltCount - 1)
                {
                    newTile = belt[i+1];
                }
                else
                {
                    var position = oldTile.Position;
                    if (conveyorBeltCount == 1)
                    {
                        direction = Vector2Int.Right;
                    }
                    else
                    {
                        // The exit direction continues the belt's last segment: if the previous
                        // belt tile is the last tile's Left neighbour the gem exits Right, if it
                        // is the Up neighbour it exits Down, and so on. A one-tile belt, or a
                        // previous tile that is not a neighbour, keeps Right.
                        var previousTile = belt[i - 1];
                        if (oldTile.Left == previousTile)
                            direction = Vector2Int.Right;
                        else if (oldTile.Right == previousTile)
                            direction = Vector2Int.Left;
                        else if (oldTile.Up == previousTile)
                            direction = Vector2Int.Down;
                        else if (oldTile.Down == previousTile)
                            direction = Vector2Int.Up;
                    }
                    position = position + direction;
                    newTile = BoardState.GetTileAt(position);
                    
                    // Example: with the belt at (0,0), (1,0), (2,0) and nothing usable at (3,0),
                    // the gem on (2,0) wraps to (0,0).
                    if(newTile == null || !newTile.CanHoldGems)
                    {
                        newTile = belt[0];
                    }
                }
                // Happens when a one-tile belt wraps onto itself.
                if(oldTile == newTile)
                {
                    continue;
                }
                // A non-belt target that already holds a gem blocks the exit, and this gem's move
                // is skipped.
                if((newTile.Type & TileType.CONVEYOR_BELT) == 0 && newTile.HasGem)
                {
                    continue;
                }
                newTile.Gem = gem;
                // Orthogonal neighbours, one step apart on exactly one axis, get an ordinary move
                // event; any other hop, such as the wrap from the last tile to the first, is
                // reported as a jump to the belt start with the exit direction.
                if(oldTile.Position.x == newTile.Position.x && Math.Abs(oldTile.Position.y - newTile.Position.y) == 1 || 
                    oldTile.Position.y == newTile.Position.y && Math.Abs(oldTile.Position.x - newTile.Position.x) == 1)
                {
                    _eventHub.EmitEvent(new GemMovedEvent(gem, oldTile, newTile));
                }
                else
                {
                    _eventHub.EmitEvent(new GemJumpedToConveyorBeltStartEvent(gem, oldTile.Position, newTile.Position, direction));
                }
                changedSomething = true;
            }
            if (!changedSomething)
            {
                return;
            }
            var boardResolver = new BoardResolver(_boardState, _gemSpawner, _gemFactory, _eventHub, _random);

            // Matches formed by the shifted gems are cleared here; possible matches are refreshed
            // only when the resolver reports a change.
            if (boardResolver.Resolve(new Dictionary<Gem, Direction>()))
            {
                EmitPossibleMatchesAndReshuffleIfNecessary();
            }
        }

        /// <summary>
        /// Lets glump steps call Swapper.DestructiveMove with this board's collaborators.
        /// </summary>
        private void DestructiveMove(Vector2Int position1, Vector2Int position2)
        {
            var swapper = new Swapper(_boardState, _gemFactory, _gemSpawner, _eventHub, _random);
            swapper.DestructiveMove(position1, position2);
        }

        /// <summary>
        /// Hammer boost: allowed when the tile type can be hammered, or the tile holds a
        /// destructible gem whose type can be hammered. On success the tile is cleared with
        /// damageValue, the cascade is resolved and matches refreshed, and only then is the boost
        /// recorded, so failed hammers leave no record, unlike LockTile and TeleportSwap.
        /// </summary>
        public void DamageWithHammer(Vector2Int position, int damageValue)
        {
            var tile = _boardState.GetTileAt(position);
            if (TileUtil.CanBeHammered(tile.Type) || (tile.HasGem && tile.Gem.CanBeDestroyed && GemUtils.CanBeHammered(tile.Gem.Type)))
            {
                EmitHammerBoostAboutToBeUsed(true);
                var boardResolver = new BoardResolver(_boardState, _gemSpawner, _gemFactory, _eventHub, _random);
                boardResolver.ClearTile(tile, GemRemovedEvent.CauseOfRemoval.HammerBoost, damageValue);
                boardResolver.Resolve(new Dictionary<Gem, Direction>());
                EmitPossibleMatchesAndReshuffleIfNecessary();
                EmitHammerBoostUsedEvent(true);
                _recording.AddBoostUsage(typeof(HammerBoost), position, new Vector2Int());
            }
            else
            {
                EmitHammerBoostAboutToBeUsed(false);
                EmitHammerBoostUsedEvent(false);
            }
        }

        #endregion Swap

        #region Cleanup After Swap
        /// <summary>
        /// Keeps the cached possible matches in step with the board. The old set is copied into a
        /// HashSet before Update, so the comparison uses PossibleMatchInfo's own Equals and
        /// GetHashCode, and an unchanged set emits nothing.
        /// </summary>
        public void EmitPossibleMatchesAndReshuffleIfNecessary()
        {
            var oldPossibleMatches = new HashSet<PossibleMatchInfo>(_possibleMatches);
            _possibleMatches.Update();

            // With reshuffling disabled and no moves left, the else branch runs instead and
            // announces the now empty set only if the set changed.
            if (ReshufflingEnabled && _possibleMatches.Any() == false)
            {
                // If there are no possible matches, reshuffle board.
                // this function will emit the same event
                if (!BoardReshuffler.ReshuffleGemsUntilAMatchExists(_random, _boardState, _possibleMatches, _eventHub, _gemFactory, false, BoardReshuffledEvent.ReasonForReshuffle.NO_VALID_MOVES, true))
                {
                    // Only reached when the reshuffler returns false; the new match set is then
                    // announced here.
                    _possibleMatches.EmitNewPossibleMatchesEvent();
                }
            }
            else if (!oldPossibleMatches.SetEquals(_possibleMatches))
            {
                // If the possible matches have changed, emit an event
                _possibleMatches.EmitNewPossibleMatchesEvent();
            }
        }

        /// <summary>
        /// Settles the board outside a swap. A change refreshes matches and ends the turn with
        /// TurnCompleteEvent; the first call on this board also emits
        /// InitialResolveBoardCompleteEvent once, whether or not anything changed.
        /// </summary>
        public void ResolveBoard()
        {
            // Because we've made a deterministic decision about a bunch of things,
            //  we still have to update the model--so create a Resolver to do that.
            var boardResolver = new BoardResolver(_boardState, _gemSpawner, _gemFactory, _eventHub, _random);

            bool boardChanged = boardResolver.Resolve(new Dictionary<Gem, Direction>());

            if (boardChanged == true)
            {
                EmitPossibleMatchesAndReshuffleIfNecessary();
                EmitEndTurnFrame();
            }
            if (true == _initialResolve)
            {
                _initialResolve = false;
                EmitInitialResolveBoardCompleteEvent();
            }
        }

        /// <summary>
        /// Same resolve, but possible matches are refreshed even when nothing changed and no
        /// TurnCompleteEvent is sent, so it can run in the middle of a turn, as glump spawning and
        /// desludging do.
        /// </summary>
        public void ResolveBoardWithoutEndingTurn()
        {
            // Because we've made a deterministic decision about a bunch of things,
            // we still have to update the model--so create a Resolver to do that.
            var boardResolver = new BoardResolver(_boardState, _gemSpawner, _gemFactory, _eventHub, _random);

            boardResolver.Resolve(new Dictionary<Gem, Direction>());
            EmitPossibleMatchesAndReshuffleIfNecessary();
        }
        #endregion Cleanup After Swap

        #region Emit Events
        private void EmitEndTurnFrame()
        {
            _eventHub.EmitEventAndEndFrame(new TurnCompleteEvent(), 2);
        }

        private void EmitInitialResolveBoardCompleteEvent()
        {
            _eventHub.EmitEventAndEndFrame(new InitialResolveBoardCompleteEvent(), 2);
        }

        private void EmitTeleportBoostUsedEvent(bool success)
        {
            _eventHub.EmitEventAndEndFrame(new TeleportBoostUsedEvent(success), 2);
        }

        /// <summary>
        /// Each boost method emits its BoostWillBeUsedEvent before the matching used event.
        /// </summary>
        private void EmitTeleportBoostAboutToBeUsed(bool success)
        {
            _eventHub.EmitEventAndEndFrame(new BoostWillBeUsedEvent(BoostType.TELEPORT, success), 2);
        }

        private void EmitLockTileBoostUsedEvent(bool success, Vector2Int position)
        {
            _eventHub.EmitEventAndEndFrame(new LockTileBoostUsedEvent(success, position), 2);
        }

        private void EmitLockTileBoostAboutToBeUsed(bool success)
        {
            _eventHub.EmitEventAndEndFrame(new BoostWillBeUsedEvent(BoostType.LOCK_TILE, success), 2);
        }

        private void EmitHammerBoostUsedEvent(bool success)
        {
            _eventHub.EmitEventAndEndFrame(new HammerBoostUsedEvent(success), 2);
        }

        #endregion Emit Events

        private void EmitHammerBoostAboutToBeUsed(bool success)
        {
            _eventHub.EmitEventAndEndFrame(new BoostWillBeUsedEvent(BoostType.HAMMER, success), 2);
        }

        /// <summary>
        /// Reshuffles whether or not moves remain. As a boost it is recorded and tagged
        /// SHUFFLE_BOOST; otherwise the reason is NO_VALID_MOVES. The reshuffler's result goes out
        /// in ShuffleBoostUsedEvent in both cases.
        /// </summary>
        public void ReshuffleBoard(bool wasABoost = false)
        {
            var reshuffleReason = BoardReshuffledEvent.ReasonForReshuffle.NO_VALID_MOVES;
            if (wasABoost)
            {
                reshuffleReason = BoardReshuffledEvent.ReasonForReshuffle.SHUFFLE_BOOST;
                _recording.AddBoostUsage(typeof(ReshuffleBoost));
            }

            var userReshufflePossible = BoardReshuffler.ReshuffleGemsUntilAMatchExists(_random, _boardState, _possibleMatches, _eventHub, _gemFactory, true, reshuffleReason, true);
            _eventHub.EmitEventAndEndFrame(new ShuffleBoostUsedEvent(userReshufflePossible), 2);
        }

        /// <summary>
        /// Sets the HUD limiter for hero mode when a HUD exists, then builds a new
        /// HeroModeController over this board's state and collaborators and activates it with the
        /// same turn count.
        /// </summary>
        public void StartHeroMode(int turnsRemaining)
        {
            // The HUD is absent when the model runs without views (tests, replays, the server).
            var gameVisuals = SingletonBehaviour<GameVisuals>.Instance;
            if (gameVisuals != null && gameVisuals._GameHUD != null && gameVisuals._GameHUD._Limiter != null)
            {
                gameVisuals._GameHUD._Limiter.SetupForHeroMode(turnsRemaining);
            }
            var heroModeController = new HeroModeController(BoardState, _eventHub, _gemFactory, _gemSpawner, _random);
            heroModeController.Activate(turnsRemaining);
        }

        /// <summary>
        /// Stores targetPosition as MoshlingLastPosition before anything else, which the respawn
        /// methods later read, then swaps the home gem from previousPosition to targetPosition
        /// unless it is already there.
        /// </summary>
        public void UpdateHomeTargetPosition(Vector2Int targetPosition, Vector2Int previousPosition, int movesFromDestination)
        {
            if (_boardState == null)
            {
                return;
            }
            _boardState.MoshlingLastPosition = targetPosition;
            if (_boardState.HomeVictoryGem != null && _boardState.HomeVictoryGem.Tile != null)
            {
                var homeTargetPosition = _boardState.HomeVictoryGem.Tile.Position;

                if (homeTargetPosition == targetPosition)
                {
                    return;
                }
                else
                {
                    if (AutomaticSwap(previousPosition, targetPosition) && _recording.ShouldSaveBoardState)
                    {
                        BoardState.RecordData(_recording);
                    }
                }
            }
        }

        /// <summary>
        /// The stored position is read back by RespawnJellybeno after desludging.
        /// </summary>
        public void DigTargetDestroyedByCreep(Vector2Int position)
        {
            _boardState.DestroyedDigTargetPosition = position;
        }

        /// <summary>
        /// The stored position and type are read back by RespawnDroppable after desludging.
        /// </summary>
        public void DroppableTargetDestroyedByCreep(Vector2Int position, GemType droppableGemType)
        {
            _boardState.DestroyedDroppablePosition = position;
            _boardState.DestroyedDroppableType = droppableGemType;
        }

        /// <summary>
        /// Puts a new home gem at MoshlingLastPosition, replacing whatever is there, then removes
        /// the capturing glump and resolves the board. The respawn runs before the glump is removed
        /// and its reference cleared.
        /// </summary>
        public void RespawnMoshlingAfterGlumping()
        {
            _recording.AddDeglumpUsage();
            var newHomeGem = _gemFactory.CreateGem(GemType.HOME_TARGET);
            _boardState.HomeVictoryGem = (HomeVictoryGem)newHomeGem;
            RespawnMoshling(newHomeGem);
            RemoveGlumpThatDestroyedMoshling();
            var boardResolver = new BoardResolver(_boardState, _gemSpawner, _gemFactory, _eventHub, _random);
            boardResolver.Resolve(new Dictionary<Gem, Direction>());
        }

        /// <summary>
        /// Desludging steps shared by the next three methods: record the use, clear the creep
        /// region touching the saved position except its start tile, resolve, then place the new
        /// gem on that start tile, replacing what it holds. This variant also makes the new gem the
        /// HomeVictoryGem.
        /// </summary>
        public void RespawnHomeTargetAfterSludging()
        {
            _recording.AddDesludgeMoshlingUsage();
            var tile = _boardState.GetTileAt(_boardState.MoshlingLastPosition);
            DestroyContinuoutCreepFromTile(tile);
            ResolveBoardWithoutEndingTurn();
            var newHomeGem = _gemFactory.CreateGem(GemType.HOME_TARGET);
            _boardState.HomeVictoryGem = (HomeVictoryGem)newHomeGem;
            RespawnMoshling(newHomeGem);
            _eventHub.EndFrame(null, 2);
        }

        /// <summary>
        /// Same steps with a DIG_VICTORY gem, which is not assigned to HomeVictoryGem.
        /// </summary>
        public void RespawnDigVictoryAfterSludging()
        {
            _recording.AddDesludgeMoshlingUsage();
            var tile = _boardState.GetTileAt(_boardState.MoshlingLastPosition);
            DestroyContinuoutCreepFromTile(tile);
            ResolveBoardWithoutEndingTurn();
            var newHomeGem = _gemFactory.CreateGem(GemType.DIG_VICTORY);
            RespawnMoshling(newHomeGem);
            _eventHub.EndFrame(null, 2);
        }

        /// <summary>
        /// Uses DestroyedDigTargetPosition, stored by DigTargetDestroyedByCreep, and places a
        /// DIG_TARGET gem.
        /// </summary>
        public void RespawnJellybenoAfterSludging()
        {
            _recording.AddDesludgeJellybenoUsage();
            var tile = _boardState.GetTileAt(_boardState.DestroyedDigTargetPosition);
            DestroyContinuoutCreepFromTile(tile);
            ResolveBoardWithoutEndingTurn();
            RespawnJellybeno();
            _eventHub.EndFrame(null, 2);
        }

        /// <summary>
        /// Uses the saved droppable position and type; unlike the other variants it does not
        /// resolve between clearing creep and respawning.
        /// </summary>
        public void RespawnDroppableAfterSludging()
        {
            _recording.AddDesludgeDroppableUsage();
            var tile = _boardState.GetTileAt(_boardState.DestroyedDroppablePosition);
            DestroyContinuoutCreepFromTile(tile);
            RespawnDroppable();
            _eventHub.EndFrame(null, 2);
        }

        /// <summary>
        /// Places the gem at MoshlingLastPosition, emitting a replace event if the tile was
        /// occupied and a spawn event otherwise. Throws InvalidOperationException when that
        /// position is not valid on this board.
        /// </summary>
        private void RespawnMoshling(Gem moshlingGem)
        {
            var position = _boardState.MoshlingLastPosition;

            if (!_boardState.IsValidPosition(position))
            {
                throw new InvalidOperationException("Trying to respawn moshling but we don't know its last known position");
            }

            var tile = _boardState.GetTileAt(position);
            if (tile.HasGem)
            {
                var removedGem = tile.Gem;
                tile.Gem = moshlingGem;
                _eventHub.EmitEvent(new GemReplacedEvent(removedGem, moshlingGem, GemReplacedEvent.CauseOfReplacement.MoshlingRespawn, position, true));
            }
            else
            {
                tile.Gem = moshlingGem;
                _eventHub.EmitEvent(new GemSpawnedEvent(moshlingGem, position, GemSpawnedEvent.CauseOfSpawn.SpecialSpawn));
            }
        }

        /// <summary>
        /// Same pattern for a gem of the saved droppable type at DestroyedDroppablePosition.
        /// </summary>
        private void RespawnDroppable()
        {
            var position = _boardState.DestroyedDroppablePosition;

            if (!_boardState.IsValidPosition(position))
            {
                throw new InvalidOperationException("Trying to respawn droppable but we don't know its last known position");
            }

            var tile = _boardState.GetTileAt(position);
            var droppableGem = _gemFactory.CreateGem(_boardState.DestroyedDroppableType);
            if (tile.HasGem)
            {
                var removedGem = tile.Gem;
                tile.Gem = droppableGem;
                _eventHub.EmitEvent(new GemReplacedEvent(removedGem, droppableGem, GemReplacedEvent.CauseOfReplacement.MoshlingRespawn, position, true));
            }
            else
            {
                tile.Gem = droppableGem;
                _eventHub.EmitEvent(new GemSpawnedEvent(droppableGem, position, GemSpawnedEvent.CauseOfSpawn.SpecialSpawn));
            }
        }

        /// <summary>
        /// Same pattern for a DIG_TARGET gem at DestroyedDigTargetPosition.
        /// </summary>
        private void RespawnJellybeno()
        {
            var position = _boardState.DestroyedDigTargetPosition;

            if (!_boardState.IsValidPosition(position))
            {
                throw new InvalidOperationException("Trying to respawn jellybeno but we don't know its last known position");
            }

            var tile = _boardState.GetTileAt(position);
            var digTargetGem = _gemFactory.CreateGem(GemType.DIG_TARGET);
            if (tile.HasGem)
            {
                var removedGem = tile.Gem;
                tile.Gem = digTargetGem;
                _eventHub.EmitEvent(new GemReplacedEvent(removedGem, digTargetGem, GemReplacedEvent.CauseOfReplacement.MoshlingRespawn, position, true));
            }
            else
            {
                tile.Gem = digTargetGem;
                _eventHub.EmitEvent(new GemSpawnedEvent(digTargetGem, position, GemSpawnedEvent.CauseOfSpawn.SpecialSpawn));
            }
        }

        /// <summary>
        /// Clears the glump stored by a capture when it still has a tile; the stored reference is
        /// reset in every case.
        /// </summary>
        private void RemoveGlumpThatDestroyedMoshling()
        {
            var glump = _boardState.GlumpWhoDestroyedMoshling;
            if (glump != null && glump.Tile != null)
            {
                //No animation here because we need to wait for the replacement of the gem to happen
                _eventHub.EmitEvent(new GemRemovedEvent(glump, GemRemovedEvent.CauseOfRemoval.MoshlingRespawn));
                glump.Tile.Gem = null;
            }
            _boardState.GlumpWhoDestroyedMoshling = null;
        }

        /// <summary>
        /// Recursive flood fill over the four neighbours, collecting connected tiles whose gem is
        /// CREEP. The set doubles as the visited set, so each tile is entered once; spawners stop
        /// the fill, a start tile without creep yields an empty set, and recursion depth grows with
        /// the size of the region.
        /// </summary>
        private void GetContinuousCreepTilesAtPosition(Tile tile, HashSet<Tile> tilesToClear)
        {
            if (!tile.HasGem || tile.Gem.Type != GemType.CREEP || tilesToClear.Contains(tile))
            {
                return;
            }
            tilesToClear.Add(tile);
            if (tile.Left != null)
            {
                GetContinuousCreepTilesAtPosition(tile.Left, tilesToClear);
            }
            if (tile.Up != null)
            {
                GetContinuousCreepTilesAtPosition(tile.Up, tilesToClear);
            }
            if (tile.Right != null)
            {
                GetContinuousCreepTilesAtPosition(tile.Right, tilesToClear);
            }
            if (tile.Down != null)
            {
                GetContinuousCreepTilesAtPosition(tile.Down, tilesToClear);
            }
        }

        /// <summary>
        /// Keeps the start tile's creep, which the respawn methods then replace, and turns every
        /// other connected creep into a random-coloured normal gem.
        /// </summary>
        private void DestroyContinuoutCreepFromTile(Tile startTile)
        {
            var continousCreepTiles = new HashSet<Tile>();
            GetContinuousCreepTilesAtPosition(startTile, continousCreepTiles);
            foreach (var tile in continousCreepTiles)
            {
                if (tile == startTile)
                {
                    continue;
                }

                var removedGem = tile.Gem;

                //replace the gem but make sure there's not a match
                do
                {
                    // Rerolled until no match is present at the tile, so no new gem completes a
                    // match at its own position when placed; the number of rolls has no bound.
                    var newGem = _gemFactory.CreateGem(GemType.NORMAL, GemColor.RANDOM_COLOR);
                    tile.Gem = newGem;
                } while (MatchFinder.IsMatchPresentAt(_boardState, tile.Position));

                _eventHub.EmitEvent(new GemReplacedEvent(removedGem, tile.Gem, GemReplacedEvent.CauseOfReplacement.Boost, tile.Position, true));
            }
            // One frame covers all the replacements.
            _eventHub.EndFrame(null, 2);
        }

        /// <summary>
        /// Turns up to superGemsToSpawn normal gems into NUKE gems, picked at random without
        /// repeats. Visible, untrapped tiles holding a normal gem that was not placed by the level
        /// data are preferred; only when none exist are the predefined tiles used. Asking for 3
        /// with 2 candidates gives 2 nukes.
        /// </summary>
        public void SpawnExtraSuperGems(int superGemsToSpawn)
        {
            var predefinedTiles = GetTilesWithPredefinedNormalGems(_levelDescription, _boardState);
            var availableTiles = _boardState.VisibleTiles.Where(tile => !predefinedTiles.Contains(tile) && tile.HasGem && tile.Gem.Type == GemType.NORMAL && !tile.IsTrapped).ToList();
            if (availableTiles.Count == 0)
                availableTiles = predefinedTiles;
            for (int i = 0; i < superGemsToSpawn && availableTiles.Count > 0; i++)
            {
                int newGemPosition = _random.GetNextInt(0, availableTiles.Count);
                var spawnTile = availableTiles[newGemPosition];

                var removedGem = spawnTile.Gem;
                spawnTile.Gem = _gemFactory.CreateGem(GemType.NUKE);

                _eventHub.EmitEvent(new GemReplacedEvent(removedGem, spawnTile.Gem, GemReplacedEvent.CauseOfReplacement.SpecialGemAction, spawnTile.Position, true));
                // Removing the chosen tile keeps it from being picked twice.
                availableTiles.Remove(availableTiles[newGemPosition]);
            }
            _eventHub.EndFrame(null, 2);
        }

        /// <summary>
        /// Lists gem-holding tiles whose starting gem data decodes to a NORMAL gem with a definite
        /// colour, skipping the start of the home path. The level's GemData is indexed by each
        /// tile's Index.
        /// </summary>
        public static List<Tile> GetTilesWithPredefinedNormalGems(LevelDescription levelDescription, BoardState boardState)
        {
            var normalGems = new List<Tile>();
            var startPathTile = GetStartingPathTile(levelDescription, boardState);
            foreach (var tile in boardState)
            {
                if (!tile.CanHoldGems || !tile.StartsGameWithGem)
                {
                    continue;
                }
                if (tile == startPathTile)
                {
                    continue;
                }
                var gemModel = levelDescription.GemData[tile.Index];
                GemType newType = GemType.NONE;
                GemColor color = GemColor.NOT_APPLICABLE;
                GemUtils.GetGemTypeColorFromBitmask(gemModel, out newType, out color);
                if (newType == GemType.NORMAL && color != GemColor.NOT_APPLICABLE)
                {
                    normalGems.Add(tile);
                }
            }
            return normalGems;
        }

        /// <summary>
        /// Returns null outside Home mode; otherwise the tile at the first path position, so
        /// PathPositions must hold at least one entry.
        /// </summary>
        public static Tile GetStartingPathTile(LevelDescription levelDescription, BoardState boardState)
        {
            if (levelDescription.LevelMode != LevelDescription.LevelModeType.Home)
                return null;
            var startPosition = levelDescription.PathPositions[0];
            return boardState.GetTileAt(startPosition);
        }

        #region Member Variables
        private const int GEMS_ALLOWED_MASK = 0x01;
        private const int HAS_SPAWNER_MASK = 0x02;

        /// <summary>
        /// Source of Board's own random choices: creep targets, glump types and spawn chances, and
        /// super-gem tiles.
        /// </summary>
        private Random _random;

        private LevelDescription _levelDescription;
        private BoardState _boardState;
        private IGemFactory _gemFactory;
        private GemSpawner _gemSpawner;
        /// <summary>
        /// Cache of legal moves; Update rebuilds it and EmitPossibleMatchesAndReshuffleIfNecessary
        /// compares it with its previous contents before announcing.
        /// </summary>
        private PossibleMatches _possibleMatches;
        private EventHub _eventHub;
        private Recording.Recording _recording;

        /// <summary>
        /// Filled by the public constructor from the level's spawn weights and read by SpawnGlumps.
        /// </summary>
        private Dictionary<GemType, float> _glumpSpawnWeights;
        /// <summary>
        /// True until the first ResolveBoard call finishes; Clone copies it.
        /// </summary>
        private bool _initialResolve = true;
        #endregion Member Variables
    }
}
