using CommonTypes;
using System.Collections.Generic;
using System.Linq;

namespace Match3
{
    /// <summary>
    /// Builds the board from a LevelDescription in a fixed order: tiles, portals, level-defined
    /// gems, spawn-tile droppables, then random fill.
    /// </summary>
    public class BoardInitializer
    {
        private LevelDescription _levelDescription;
        private BoardState _boardState;
        private IGemFactory _gemFactory;
        private GemSpawner _gemSpawner;
        private EventHub _eventHub;

        public BoardInitializer(BoardState boardState, IGemFactory gemFactory, GemSpawner gemSpawner, EventHub eventHub)
        {
            _boardState = boardState;
            _gemFactory = gemFactory;
            _gemSpawner = gemSpawner;
            _eventHub = eventHub;
        }

        public void Initialize(LevelDescription levelDescription)
        {
            _levelDescription = levelDescription;

            ConstructTilesForBoard();
            // Portals are linked after every tile exists, because both ends are looked up on the
            // board.
            ConstructPortalsForBoard();

            // Tile creation is sent and its frame closed before any gem event, so views have tiles
            // to place gems on.
            _eventHub.EmitEventAndEndFrame(new TilesCreatedEvent(_boardState), 2);

            // place any gems that come from the level description first, since those should have priority of space
            PlaceGemsThatAreDefinedInLevelDescription();

            // put a droppable at the top of any spawn tiles
            SpawnAnyDroppablesRequired();

            // then fill out the rest of the board
            FillBlankTilesThatShouldContainGems();

            // Closes the frame that holds all the gem spawn events emitted above.
            _eventHub.EndFrame(null, 2);
        }

        /// <summary>
        /// Step through the board size, determining whether or not there should be a tile path over that coordinate, and then
        /// construct it accordingly.
        /// </summary>
        private void ConstructTilesForBoard()
        {
            // Sometimes the path will be longer than the number of tiles in the level. In this case, we clip the end tile 
            // from the paths and add a X1 spawn instead. To avoid modifying the LevelDescription, make a copy of
            // the path so that we can preserve the original.
            List<Vector2Int> levelDescriptionPathPositions = new List<Vector2Int>(_levelDescription.PathPositions);
            Vector2Int? spawnTilePosition = null;
            
            List<Vector2Int> convBeltPositions = new List<Vector2Int>(_levelDescription.ConveyorBeltPositions);

            if(levelDescriptionPathPositions.Count > 0)
            {
                // The last path position becomes the spawn tile and is removed from the path list,
                // so it is not also marked as PATH.
                spawnTilePosition = levelDescriptionPathPositions[levelDescriptionPathPositions.Count - 1];
                // Remove drops only the first equal entry; a repeated position would still be
                // treated as path.
                levelDescriptionPathPositions.Remove(spawnTilePosition.Value);
            }

            for(int y = 0; y < _levelDescription.LevelSize.height; ++y)
            {
                for(int x = 0; x < _levelDescription.LevelSize.width; ++x)
                {
                    Vector2Int position = new Vector2Int(x, y);
                    // LevelTileData is row-major: on a 9-wide board, (2, 3) reads index 3 * 9 + 2
                    // = 29.
                    int index = (y * _levelDescription.LevelSize.width) + x;
                    TileType tileType = (TileType)_levelDescription.LevelTileData[index];

                    if(levelDescriptionPathPositions.Contains(position))
                    {
                        // Path takes priority: a position listed as both path and conveyor belt
                        // gets only the PATH flag.
                        tileType = TileType.PATH | tileType;
                    }
                    else if(convBeltPositions.Contains(position))
                    {
                        tileType = TileType.CONVEYOR_BELT | tileType;
                    }

                    // if we have a spawn position, then overwrite whatever this position was initialized with so
                    // that it becomes a path tile with a spawn on it. That tile will need to later get all of the pathway
                    // meta data. IF a spawn position doesn't exist, then we're in an old map/level version, so use old logic
                    // to determine the spawn position.
                    if(spawnTilePosition != null)
                    {
                        if(position == spawnTilePosition && spawnTilePosition != null)
                        {
                            // Replaces the flags outright rather than OR-ing them, so the spawn
                            // tile keeps none of its level data or path flags.
                            tileType = TileType.TREEHOUSE;
                        }
                    }
                    _boardState.CreateTileAt(position, index, tileType);
                }
            }
        }

        private void ConstructPortalsForBoard()
        {
            for(int i = 0; i < _levelDescription.Portals.Count; i++)
            {
                Vector2Int[] portal = _levelDescription.Portals[i];
                Vector2Int enterTilePos = portal[0];
                Vector2Int exitTilePos = portal[1];
                // A coordinate of -1 on either end marks an unset portal, which is skipped without
                // linking.
                if(enterTilePos.x == -1 || enterTilePos.y == -1 || exitTilePos.x == -1 || exitTilePos.y == -1)
                {
                    continue;
                }
                Tile enterPortalTile = _boardState.GetTileAt(enterTilePos);
                Tile exitPortalTile = _boardState.GetTileAt(exitTilePos);
                // Both ends store the portal index i, so each end can be matched to its own entry
                // in the level data.
                enterPortalTile.EntrancePortal = new Tile.PortalData(exitPortalTile, i);
                exitPortalTile.ExitPortal = new Tile.PortalData(enterPortalTile, i);
            }
        }

        private void PlaceGemsThatAreDefinedInLevelDescription()
        {
            if(_levelDescription.GemData == null)
            {
                return;
            }

            Tile startingPathTile = Board.GetStartingPathTile(_levelDescription, _boardState);
            List<Tile> tilesThatHaveGems = new List<Tile>();
            foreach(Tile tile in _boardState)
            {
                // some tiles can hold gems, but don't start the game with any, like conveyor belts. Make sure we
                // avoid them.
                if(!tile.CanHoldGems || !tile.StartsGameWithGem)
                {
                    continue;
                }

                int gemType = _levelDescription.GemData[tile.Index];

                GemType type = GemType.NONE;
                GemColor color = GemColor.NOT_APPLICABLE;
                GemUtils.GetGemTypeColorFromBitmask(gemType, out type, out color);

                // replace the first path tile with what would appear to be the start gem. This gem is always
                // the path finish, which indicates that > 3 matches in a step will send moshlings to start the game
                if(tile == startingPathTile)
                {
                    type = GemType.HOME_TARGET;
                    color = GemColor.NOT_APPLICABLE;
                }

                // Tiles defined with no gem are left for the random fill step.
                if(type == GemType.NONE)
                {
                    continue;
                }

                if(color != GemColor.NONE)
                {
                    // for drop levels, there always needs to be a droppable on the board when there are moshlings
                    // available to be dropped from its top, and droppables present in the level
                    if(type == GemType.DROPPABLE_1 && BoardShouldStartWithDroppableMoshling())
                    {
                        type = GemType.DROPPABLE_MOSHLING;
                        _boardState.MoshlingLastPosition = tile.Position;
                    }

                    tile.Gem = _gemFactory.CreateGem(type, color);

                    // Update MoshlingLastPosition for Droppables, HomeVictoryGem and DigVictoryGem
                    if(type == GemType.DROPPABLE_MOSHLING)
                    {
                        _boardState.DroppableMoshlingGem = (DroppableMoshlingGem)tile.Gem;
                    }
                    else if(type == GemType.HOME_TARGET)
                    {
                        _boardState.MoshlingLastPosition = tile.Position;
                        _boardState.HomeVictoryGem = (HomeVictoryGem)tile.Gem;
                    }
                    else if(type == GemType.DIG_VICTORY)
                    {
                        _boardState.MoshlingLastPosition = tile.Position;
                    }
                    
                    tilesThatHaveGems.Add(tile);
                }
            }

            // Spawn events are sent after all gems are placed, so listeners see the finished
            // layout.
            foreach(Tile tile in tilesThatHaveGems)
            {
                _eventHub.EmitEvent(new GemSpawnedEvent(tile.Gem, tile.Position, GemSpawnedEvent.CauseOfSpawn.BoardSetup));
            }
        }

        private bool BoardShouldStartWithDroppableMoshling()
        {
            if(_levelDescription.LevelMode != LevelDescription.LevelModeType.Drop)
            {
                return false;
            }

            // Each array is read at indices 0 to 2, so both must have at least three entries.
            int droppableTargetsCount = _levelDescription.DroppableTargets[0] + _levelDescription.DroppableTargets[1] + _levelDescription.DroppableTargets[2];
            int droppableInitialCount = _levelDescription.InitialDroppables[0] + _levelDescription.InitialDroppables[1] + _levelDescription.InitialDroppables[2];

            // Adds one for the droppable placed on the board, e.g. targets 1+0+0 becomes 2 and
            // matches an initial count of 2; with no targets it becomes 1 and needs no initial
            // droppables.
            droppableTargetsCount++;

            return (droppableTargetsCount == 1 && droppableInitialCount == 0) ||
                    (droppableTargetsCount == droppableInitialCount);
        }

        private void SpawnAnyDroppablesRequired()
        {
            List<Tile> spawnTiles = _boardState.Where(tile => tile.IsSpawnTile).ToList();

            foreach(Tile tile in spawnTiles)
            {
                // A null gem from the spawner means no droppable is due, and the spawn tile stays
                // empty.
                Gem ingredientGem = _gemSpawner.CreateInitialGem();

                if(ingredientGem != null)
                {
                    tile.Gem = ingredientGem;
                    _eventHub.EmitEvent(new GemSpawnedEvent(ingredientGem, tile.Position, GemSpawnedEvent.CauseOfSpawn.BoardSetup));
                }
            }
        }

        /// <summary>
        /// Finds any tiles that are supposed to have gems, but don't, and gives them a random gem that doesn't match
        /// anything.
        /// </summary>
        private void FillBlankTilesThatShouldContainGems()
        {
            // if we've reached this point without a gem, then we'll do a bit more looking - any tiles that are supposed to
            // start with a gem that don't have one will get a random one.
            Tile[] tilesThatShouldStartWithGemsButDont = _boardState.Where(tile => tile.StartsGameWithGem && tile.HasGem == false).ToArray();
            foreach(Tile tile in tilesThatShouldStartWithGemsButDont)
            {
                // there's a while loop here because one of the premises being matched is that all match made after it
                // will be lifted and moved along the path. However, when you reach the end of a path, it just sits 
                // on top of the path end tile. Only by re-matching can you move things on a path again, so the gems
                // that are adjacent to the path end always end up sitting on that path end when the board first
                // starts up, which looks bad. So, this while loop ensures that we are spawning gems not only on
                // blank tiles, but tiles that don't immediately match.
                do
                {
                    GemType type = GemType.NORMAL;
                    if(_levelDescription.GemData != null)
                    {
                        // Only the gem type is taken from level data; colour is always random for
                        // these tiles.
                        int gemType = _levelDescription.GemData[tile.Index];
                        GemColor color = GemColor.NOT_APPLICABLE;
                        GemUtils.GetGemTypeColorFromBitmask(gemType, out type, out color);
                    }

                    if(type != GemType.NONE)
                    {
                        // A NONE type places nothing, so the loop leaves the tile empty and exits
                        // once no match is found.
                        tile.Gem = _gemFactory.CreateGem(type, GemColor.RANDOM_COLOR);
                    }
                }
                while(MatchFinder.IsMatchPresentAt(_boardState, tile.Position));
            }

            // Events are sent after all tiles are filled, so no event reports a gem that a reroll
            // later replaced.
            foreach(Tile tile in tilesThatShouldStartWithGemsButDont)
            {
                if(tile.Gem != null)
                {
                    _eventHub.EmitEvent(new GemSpawnedEvent(tile.Gem, tile.Position, GemSpawnedEvent.CauseOfSpawn.BoardSetup));
                }
            }
        }
    }
}
