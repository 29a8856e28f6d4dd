using System;
using System.Collections.Generic;
using System.Linq;
using CommonTypes;

namespace Match3 {
    /// <summary>
    /// Runs the board to a stable state after a move: fill gaps, clear matches, remove droppables
    /// at the bottom, spawn, and repeat until none of these changes anything. Emits view events and
    /// ends frames as it goes.
    /// </summary>
    public class BoardResolver {
        private BoardState _boardState;
        private EventHub _eventHub;
        private Random _random;
        private GemSpawner _gemSpawner;
        private IGemFactory _gemFactory;
        private int _chainIndex;
        private bool _portalUsedThisIteration = false;

        public BoardResolver(BoardState boardState, GemSpawner gemSpawner, IGemFactory gemFactory, EventHub eventHub, Random random) {
            _gemSpawner = gemSpawner;
            _boardState = boardState;
            _eventHub = eventHub;
            _random = random;
            _gemFactory = gemFactory;
        }

        /// <summary>
        /// Returns true only if at least one match, droppable removal or spawn happened; gem
        /// movement alone returns false. The passed dictionary is read to choose where special gems
        /// appear and is emptied after each clearing pass.
        /// </summary>
        public bool Resolve(Dictionary<Gem, Direction> gemsMovedToMoveDirection) {
            int chainIndex = 0;
            _portalUsedThisIteration = false;
            // The local chainIndex counts loop passes for the return value, while _chainIndex
            // numbers the chains reported to the view; the two are kept separately.
            _chainIndex = 0; // Used so that we can inform the view when a chain has ended
            while (true) {
                // A ChainEnded frame is emitted only after a fill that moved something, so a pass
                // with nothing falling reports no chain.
                if (MoveGemsToFillAllGaps(gemsMovedToMoveDirection)) {
                    EmitChainEndedFrame(_chainIndex++);
                }

                var hasClearedMatch = ClearMatches(gemsMovedToMoveDirection);
                var hasClearedDroppable = ClearDroppablesAtBottom();
                var hasSpawnedGem = SpawnGemInTilesIfSpawner();

                // The loop stops only when a whole pass changes nothing; a spawn alone is enough
                // to go round again, since new gems may fall or match.
                if (!hasClearedMatch && !hasClearedDroppable && !hasSpawnedGem) {
                    break;
                }

                chainIndex++;
                _eventHub.EndFrame();
            }

            if (chainIndex == 0) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Repeats sweeps until one moves nothing, ending an event frame after every sweep,
        /// including the final empty one. Returns whether any sweep moved a gem.
        /// </summary>
        private bool MoveGemsToFillAllGaps(Dictionary<Gem, Direction> gemsMovedToMoveDirection) {
            bool hasMovedAnyGems = false;
            // Iterate through bottom to top and right to left, removing all empty tiles in one pass.
            var visibleTiles = _boardState.Reverse().ToArray();

            // We keep track of gems moved this frame since without it, we would be able to move some gems multiple
            // times in one frame. This can happen e.g. with gems that can move horizontally.
            // Example from portal fall. Gem moved through the portal will also attempt to fall at the same time or
            // vice versa. Can also happen with the special gem that swaps up and down.
            var gemsMovedThisFrame = new HashSet<Gem>();
            while (true) {
                // Cleared per sweep, so a gem may move once per frame but again in the next sweep.
                gemsMovedThisFrame.Clear();
                bool hasMovedGemThisFrame = false;
                foreach (var tile in visibleTiles) {
                    // Only iterate through tiles where we can have gems
                    if (!tile.CanHoldGems || tile.HasGem) {
                        continue;
                    }

                    if (!MoveGemToTileAndFillGapLeftBehind(tile, gemsMovedToMoveDirection, gemsMovedThisFrame)) {
                        continue;
                    }

                    hasMovedAnyGems = true;
                    hasMovedGemThisFrame = true;
                }

                _eventHub.EndFrame();
                if (!hasMovedGemThisFrame) {
                    break;
                }
            }

            return hasMovedAnyGems;
        }

        /// <summary>
        /// Collects every distinct match on the board, groups matches sharing tiles into shapes,
        /// damages neighbours, then clears. Returns false without touching anything when no match
        /// exists.
        /// </summary>
        private bool ClearMatches(Dictionary<Gem, Direction> gemsMovedToMoveDirection) {
            // Build up a collection of matches by tile involved
            var matchesByTileInvolved = new Dictionary<Tile, List<List<Tile>>>();
            // Lists are compared by reference here, so duplicates are filtered with SequenceEqual
            // below; the same match is found again from each tile it covers.
            var matches = new HashSet<List<Tile>>();
            foreach (Tile tile in _boardState.VisibleTiles) {
                var matchesAtCurrentPosition = MatchFinder.GetAllMatchesAt(_boardState, tile.Position);

                foreach (var match in matchesAtCurrentPosition) {
                    if (matches.Any(x => x.SequenceEqual(match))) {
                        // This match has already been added
                        continue;
                    }

                    matches.Add(match);
                    foreach (Tile tileInMatch in match) {
                        List<List<Tile>> matchesOnTile;
                        if (!matchesByTileInvolved.TryGetValue(tileInMatch, out matchesOnTile)) {
                            matchesOnTile = new List<List<Tile>>();
                            matchesByTileInvolved.Add(tileInMatch, matchesOnTile);
                        }
                        matchesOnTile.Add(match);
                    }
                }
            }

            if (matches.Count == 0) {
                return false;
            }

            var processedMatches = GroupMatches(matches, matchesByTileInvolved);
            var tilesInMatches = processedMatches.SelectMany(match => match.GemsInMatch.Select(gem => gem.Tile)).ToArray();
            // Damage uses the matched tiles before they are cleared, so neighbours are found while
            // the match gems still stand.
            BoardDamager.DamageAdjacentGems(_boardState, tilesInMatches, _gemFactory, _eventHub);
            BoardDamager.DamageAdjacentTiles(_boardState, tilesInMatches, _eventHub);
            ClearGemsInMatches(processedMatches, gemsMovedToMoveDirection);

            // Move directions only apply to the first match after a move; later chain matches get
            // no triggering direction.
            gemsMovedToMoveDirection.Clear();

            return true;
        }

        /// <summary>
        /// Removes droppable gems on the lowest valid row, except on tiles with an entrance portal,
        /// where the gem can still travel on. Always ends a frame, even when nothing was removed.
        /// </summary>
        private bool ClearDroppablesAtBottom() {
            bool hasClearedDroppable = false;
            foreach (Tile tile in _boardState) {
                if (tile.Position.y == _boardState.LowestValidTileY && !tile.HasEntrancePortal) {
                    var gem = tile.Gem;

                    if (gem is DroppableGem) {
                        _eventHub.EmitEvent(new GemRemovedEvent(gem, GemRemovedEvent.CauseOfRemoval.DroppableAtBottom));
                        hasClearedDroppable = true;
                        tile.Gem = null;
                    }
                }
            }
            _eventHub.EndFrame();
            return hasClearedDroppable;
        }

        /// <summary>
        /// Picks the gem that should fill an empty tile: straight down first, otherwise a diagonal
        /// slide from above-left or above-right. Returns null when the tile is full, cannot hold
        /// gems or nothing may come in.
        /// </summary>
        private Gem GetGemToMoveIntoTile(Tile tile) {
            if (tile.HasGem || !tile.CanHoldGems) {
                return null;
            }
            var tileAbove = tile.Up;

            if (tileAbove == null) {
                return null;
            }

            if (tileAbove.GemCanFall) {
                return tileAbove.Gem;
            }

            // For blank tiles, we want to check whether a gem can fall to that tile. This is not true if there is an
            // unsupported gem above the tile, since that gem can only fall down
            var tileAboveLeft = tile.Up.Left;
            var tileAboveRight = tile.Up.Right;

            Gem gemToFallLeft = null;
            Gem gemToFallRight = null;

            // Cannot have a gem in this tile if there is an unsupported gem that can fall to that tile
            bool aboveTileHasStuckGem = tileAbove.HasGem && !tileAbove.GemCanFall;
            bool aboveTileIsHole = tileAbove.CanHoldGems && !aboveTileHasStuckGem;
            // A diagonal slide is refused while a gem higher up can still fall straight into this
            // column; that gem has priority.
            if (aboveTileIsHole && tileAbove.HasUnsupportedGemAbove()) {
                return null;
            }

            // We have to be able to stand on the tile in order to allow this tile to move towards us
            if (tileAboveLeft != null && tileAboveLeft.GemCanFall && tileAboveLeft.IsSupported()) {
                gemToFallLeft = tileAboveLeft.Gem;
            }
            if (tileAboveRight != null && tileAboveRight.GemCanFall && tileAboveRight.IsSupported()) {
                gemToFallRight = tileAboveRight.Gem;
            }

            if (gemToFallLeft != null && gemToFallRight == null) {
                return gemToFallLeft;
            }
            if (gemToFallRight != null && gemToFallLeft == null) {
                return gemToFallRight;
            }
            if (gemToFallRight != null && gemToFallLeft != null) {
                // When both diagonals qualify the side is chosen by the shared random source, so
                // replays with the same seed choose the same side.
                return _random.GetNextFloat() > 0.5f ? gemToFallRight : gemToFallLeft;
            }

            return null;
        }

        /// <summary>
        /// Fills a gap, then follows the gap upward: each moved gem leaves its old tile empty and
        /// that tile is filled next. Stops at a spawner, which creates a gem, or when nothing can
        /// move in.
        /// </summary>
        private bool MoveGemToTileAndFillGapLeftBehind(Tile blankTile, Dictionary<Gem, Direction> gemsMovedToMoveDirection, HashSet<Gem> gemsMovedThisFrame) {
            bool movedGem = false;
            while (true) {
                if (blankTile.IsSpawnerAndAbleToSpawn) {
                    Gem gem = _gemSpawner.CreateGem();
                    blankTile.Gem = gem;
                    movedGem = true;
                    _eventHub.EmitEvent(new GemSpawnedEvent(gem, blankTile.Position, GemSpawnedEvent.CauseOfSpawn.SpawnTile));
                    break;
                }

                if (blankTile.ExitPortal != null) {
                    // A gap under a portal exit takes the gem from the entrance tile, and the
                    // search continues at the entrance, which is now empty.
                    var portalTile = blankTile.ExitPortal.Other;
                    if (portalTile.HasGem && portalTile.GemCanFall) {
                        movedGem = true;
                        MoveGemThroughPortal(portalTile.Gem, portalTile, blankTile, gemsMovedThisFrame);
                        // Continue the loop with the tile right before the portal
                        blankTile = portalTile;
                        continue;
                    }
                }

                var gemToMove = GetGemToMoveIntoTile(blankTile);
                // A gem already moved this frame is not moved again; without this, portal and
                // diagonal moves could carry one gem several tiles in a frame.
                if (gemToMove == null || gemsMovedThisFrame.Contains(gemToMove)) {
                    break;
                }
                var fromTile = gemToMove.Tile;
                movedGem = true;
                MoveGemToTile(gemToMove, blankTile, gemsMovedToMoveDirection, gemsMovedThisFrame);
                // The gem's old tile is read before the move, since the move changes gem.Tile.
                blankTile = fromTile;
            }

            return movedGem;
        }

        private void MoveGemThroughPortal(Gem gem, Tile portalEntranceTile, Tile portalExitTile, HashSet<Gem> gemsMovedThisFrame) {
            // The last flag is true only for the first portal use since Resolve began.
            _eventHub.EmitEvent(new GemWentThroughPortalEvent(gem, portalEntranceTile.Position, portalExitTile.Position, GemWentThroughPortalEvent.Cause.Fall, !_portalUsedThisIteration));
            portalExitTile.Gem = gem;
            gemsMovedThisFrame.Add(gem);
            _portalUsedThisIteration = true;
        }

        private void EmitChainEndedFrame(int chainIndex) {
            _eventHub.EmitEventAndEndFrame(new ChainEndedEvent(chainIndex));
        }

        /// <summary>
        /// Spawns on every spawner that can currently spawn; a frame is ended only if something
        /// spawned.
        /// </summary>
        private bool SpawnGemInTilesIfSpawner() {
            bool hasSpawnedGem = false;
            foreach (Tile tile in _boardState) {
                if (tile.IsSpawnerAndAbleToSpawn) {
                    Gem gem = _gemSpawner.CreateGem();
                    tile.Gem = gem;
                    _eventHub.EmitEvent(new GemSpawnedEvent(gem, tile.Position, GemSpawnedEvent.CauseOfSpawn.SpawnTile));
                    hasSpawnedGem = true;
                }
            }
            if (hasSpawnedGem) {
                _eventHub.EndFrame();
            }
            return hasSpawnedGem;
        }

        /// <summary>
        /// Groups matches that share a tile into one MatchInfo. Tiles in the most matches are
        /// handled first, so a crossing tile claims both its lines before either is taken as a
        /// plain line.
        /// </summary>
        private List<MatchInfo> GroupMatches(HashSet<List<Tile>> matches, Dictionary<Tile, List<List<Tile>>> matchesByTileInvolved) {
            var processedMatches = new List<MatchInfo>();
            // Note that we must use list and sort with order here since otherwise, we would be susceptible to
            // situations where we would get matches with the same ID being returned from different instances of this
            // class (such as when verifying with SimulationController)
            var tilesInvolved = new List<Tile>(matchesByTileInvolved.Keys);
            // Arguments are swapped on purpose to sort descending by match count. List.Sort is not
            // stable, so ties keep no fixed order.
            tilesInvolved.Sort((b, a) => matchesByTileInvolved[a].Count.CompareTo(matchesByTileInvolved[b].Count));

            foreach (var tileInvolved in tilesInvolved) {
                var allMatchesOnTile = matchesByTileInvolved[tileInvolved];

                // Skip processing this tile if some of its matches has been processed by previous iteration
                if (!allMatchesOnTile.All(m => matches.Contains(m))) {
                    continue;
                }

                allMatchesOnTile.ForEach(m => matches.Remove(m));
                MatchInfo.MatchType type;
                int maxGemLineLength = 0;
                if (allMatchesOnTile.Count == 1) {
                    // Simple case, just a line match
                    maxGemLineLength = allMatchesOnTile[0].Count;
                    type = MatchInfo.MatchType.LINE;
                } else {
                    foreach (var match in allMatchesOnTile) {
                        if (match.Count > maxGemLineLength) {
                            maxGemLineLength = match.Count;
                        }
                    }
                    // Std that we have precisely 2 matches if we have received more than 1 match from this tile
                    var firstMatchEndPoints = new List<Tile>() {allMatchesOnTile[0].First(), allMatchesOnTile[0].Last()};
                    var secondMatchEndPoints = new List<Tile>() {allMatchesOnTile[1].First(), allMatchesOnTile[1].Last()};

                    // Example: lines sharing an end tile form an L; an end lying inside the other
                    // line forms a T; crossing in the middles of both is a cross.
                    if (firstMatchEndPoints.Intersect(secondMatchEndPoints).Any()) {
                        // One of the end points for both matches are the same, create L shaped match
                        type = MatchInfo.MatchType.L_SHAPE;
                    } else if (firstMatchEndPoints.Intersect(allMatchesOnTile[1]).Any() || secondMatchEndPoints.Intersect(allMatchesOnTile[0]).Any()) {
                        // T shaped match
                        type = MatchInfo.MatchType.T_SHAPE;
                    } else {
                        // If we have received more than one match, we have to be cross shaped or U shaped
                        type = MatchInfo.MatchType.CROSS_SHAPE;
                    }
                }

                // Distinct drops the shared crossing tile, so a 3 by 3 cross gives 5 gems, not 6.
                var gems = allMatchesOnTile.SelectMany(tile => tile).Distinct().ToList();
                var gemsInMatch = new List<Gem>(gems.Count);
                gemsInMatch.AddRange(gems.Select(tile => tile.Gem));
                var matchInfo = new MatchInfo(type, gemsInMatch);
                matchInfo.MaxGemLineLength = maxGemLineLength;
                processedMatches.Add(matchInfo);
            }
            return processedMatches;
        }

        /// <summary>
        /// Clears one tile through the same activation path as matches, with the given cause and
        /// damage, then ends a frame.
        /// </summary>
        public void ClearTile(Tile tile, GemRemovedEvent.CauseOfRemoval causeOfRemoval, int damage) {
            var tilesHit = new Dictionary<Tile, GemColor>();
            tilesHit.Add(tile, GemColor.NOT_APPLICABLE);
            var gemsHit = new HashSet<Gem>();
            if (tile.Gem != null) {
                gemsHit.Add(tile.Gem);
            }
            var tilesMatched = new HashSet<Tile>();
            tilesMatched.Add(tile);
            var spawns = new List<SpawnInfo>();
            GemActivator.ActivateGems(gemsHit, tilesMatched, spawns, causeOfRemoval, damage, new List<Tile>(), _eventHub, _gemFactory, _boardState);
            _eventHub.EndFrame();
        }

        private void ClearGemsInMatches(IEnumerable<MatchInfo> matches, Dictionary<Gem, Direction> gemsMovedToMoveDirection) {
            var tilesMatched = new HashSet<Tile>();
            var spawns = new List<SpawnInfo>();
            foreach (var match in matches) {
                var gemsMatchedEvent = new GemsMatchedEvent(match.Type, match.GemsInMatch, _chainIndex, match.MatchColor);
                _eventHub.EmitEvent(gemsMatchedEvent);
                var spawnInfo = GetSpawnInfoForMatch(match, gemsMovedToMoveDirection, spawns);

                // Notify gems that they have been matched
                foreach (Gem gem in match.GemsInMatch) {
                    var tile = gem.Tile;
                    tile.Gem.WasInMatch(match);
                    var oldType = tile.Type;
                    tile.WasInMatch();
                    var newType = tile.Type;

                    if (oldType != newType) {
                        _eventHub.EmitEvent(new TileTypeChangedEvent(tile, oldType, newType, GemRemovedEvent.CauseOfRemoval.Match));
                    }

                    // Frozen or trapped tiles absorb the match: the tile changes type but its gem
                    // is neither hit nor removed.
                    if (!TileUtil.IsFrozen(oldType) && !TileUtil.IsTrapped(oldType)) {
                        tilesMatched.Add(tile);
                    }
                }

                if (spawnInfo != null) {
                    spawns.Add(spawnInfo);
                }
            }

            var gemsHit = new HashSet<Gem>();
            foreach (var tile in tilesMatched) {
                gemsHit.Add(tile.Gem);
            }
            GemActivator.ActivateGems(gemsHit, tilesMatched, spawns, GemRemovedEvent.CauseOfRemoval.Match, 1, new List<Tile>(), _eventHub, _gemFactory, _boardState);
            _eventHub.EndFrame();
        }

        /// <summary>
        /// A special gem waiting to be placed once the matched gems are removed.
        /// </summary>
        public class SpawnInfo {
            public SpawnInfo(Tile targetTile, Gem gem) {
                TargetTile = targetTile;
                Gem = gem;
            }

            public Tile TargetTile { get; private set; }

            public Gem Gem { get; private set; }

            /// <summary>
            /// Throws if the target cannot hold gems or is still occupied, so it must run after the
            /// target has been cleared.
            /// </summary>
            public void Spawn(EventHub eventHub) {
                if (!TargetTile.CanHoldGems) {
                    throw new InvalidOperationException("Target of spawn cannot hold gems.");
                }

                if (TargetTile.HasGem) {
                    throw new InvalidOperationException(String.Format("Tried to spawn gem {0} in tile {1} which is already occupied by gem {2}", Gem, TargetTile.Position, TargetTile.Gem));
                }

                TargetTile.Gem = Gem;
                eventHub.EmitEvent(new GemSpawnedEvent(Gem, TargetTile.Position, GemSpawnedEvent.CauseOfSpawn.SpecialGem));
            }
        }

        private SpawnInfo GetSpawnInfoForMatch(MatchInfo match, Dictionary<Gem, Direction> gemsMovedToMoveDirection, List<SpawnInfo> spawns) {
            if (_random == null) {
                throw new Exception();
            }
            // The special gem goes where the triggering gem was; earlier spawns are passed in so
            // two matches can avoid picking the same tile.
            Gem gemThatTriggeredMatch = match.GetGemToReplaceWithSpecialGem(_random, gemsMovedToMoveDirection, spawns);
            // No gem can take a special gem, so the match spawns none.
            if (gemThatTriggeredMatch == null) {
                return null;
            }
            // A match counts as coloured only if every gem in it has a colour; any colourless gem
            // makes it a non-colour match.
            if (match.GemsInMatch.All(gem => gem.Color != GemColor.NOT_APPLICABLE)) {
                return GetSpawnInfoForColorMatch(match, gemThatTriggeredMatch);
            } else {
                return GetSpawnInfoForNonColorMatch(match, gemThatTriggeredMatch);
            }
        }

        /// <summary>
        /// Three of a kind merge one size up; a match of LARGEST or of mixed types gives nothing.
        /// </summary>
        private SpawnInfo GetSpawnInfoForNonColorMatch(MatchInfo match, Gem gemThatTriggeredMatch) {
            // If the match only contains one type of gem, we can create a gem that is the same type, but a higher level
            var gemType = match.GemsInMatch[0].Type;
            if (match.GemsInMatch.All(gem => gem.Type == gemType)) {
                Gem gem = null;
                switch (gemType) {
                    case GemType.SMALL_SUPER_MERGE:
                        gem = _gemFactory.CreateGem(GemType.MEDIUM_SUPER_MERGE, GemColor.NOT_APPLICABLE);
                        break;

                    case GemType.MEDIUM_SUPER_MERGE:
                        gem = _gemFactory.CreateGem(GemType.LARGE_SUPER_MERGE, GemColor.NOT_APPLICABLE);
                        break;

                    case GemType.LARGE_SUPER_MERGE:
                        gem = _gemFactory.CreateGem(GemType.LARGEST_SUPER_MERGE, GemColor.NOT_APPLICABLE);
                        break;
                }
                if (gem != null) {
                    return new SpawnInfo(gemThatTriggeredMatch.Tile, gem);
                }
            }
            return null;
        }

        private SpawnInfo GetSpawnInfoForColorMatch(MatchInfo match, Gem gemThatTriggeredMatch) {
            Gem gem = null;
            var tile = gemThatTriggeredMatch.Tile;
            // Create the correct gem based on match shape
            switch (match.Type) {
                case MatchInfo.MatchType.LINE:
                    switch (match.GemsInMatch.Count) {
                        case 1:
                        case 2:
                        case 3:
                            // Matches of size 3 and smaller do not create special gems
                            break;

                        case 4:
                            // Check if the tiles are on the same vertical or horizontal position...
                            bool sameXPosition = match.GemsInMatch[0].Tile.Position.x == match.GemsInMatch[1].Tile.Position.x;
                            var lineClearerType = sameXPosition ? GemType.HORIZONTAL_CLEARER : GemType.VERTICAL_CLEARER;

                            gem = _gemFactory.CreateGem(lineClearerType, gemThatTriggeredMatch.Color);
                            break;

                        // Lines of five or more make a nuke.
                        default:
                            gem = _gemFactory.CreateGem(GemType.NUKE, GemColor.NOT_APPLICABLE);
                            break;
                    }
                    break;

                case MatchInfo.MatchType.T_SHAPE:
                case MatchInfo.MatchType.L_SHAPE:
                case MatchInfo.MatchType.CROSS_SHAPE:
                    // Create an area gem if line length is not greater than 4, otherwise create a nuke.
                    if (match.MaxGemLineLength > 4) {
                        gem = _gemFactory.CreateGem(GemType.NUKE, GemColor.NOT_APPLICABLE);
                    } else {
                        gem = _gemFactory.CreateGem(GemType.AREA, gemThatTriggeredMatch.Color);
                    }
                    break;
            }
            if (gem != null) {
                return new SpawnInfo(tile, gem);
            }
            return null;
        }

        private void MoveGemToTile(Gem gem, Tile to, Dictionary<Gem, Direction> gemsMovedToMoveDirection, HashSet<Gem> gemsMovedThisFrame) {
            _eventHub.EmitEvent(new GemMovedEvent(gem, gem.Tile, to));
            // Position y grows downward here, so a positive y offset is DOWN. x is checked first,
            // so a diagonal slide is recorded as LEFT or RIGHT.
            var offset = to.Position - gem.Tile.Position;
            if (offset.x > 0) {
                gemsMovedToMoveDirection[gem] = Direction.RIGHT;
            } else if (offset.x < 0) {
                gemsMovedToMoveDirection[gem] = Direction.LEFT;
            } else if (offset.y > 0) {
                gemsMovedToMoveDirection[gem] = Direction.DOWN;
            } else {
                gemsMovedToMoveDirection[gem] = Direction.UP;
            }
            to.Gem = gem;
            gemsMovedThisFrame.Add(gem);
        }
    }
}
