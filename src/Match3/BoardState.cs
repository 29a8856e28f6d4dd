using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CommonTypes;

namespace Match3
{
    /// <summary>
    /// The grid of tiles and the board-wide facts the rules keep between turns. Tiles are stored
    /// and enumerated by index, y * width + x (top row first); positions off the board have no
    /// tile. Visible bounds are inclusive.
    /// </summary>
    public class BoardState : IEnumerable<Tile>
    {
        private readonly Tile[] _tiles;
        private int _lowestValidTileY = -1;

        public BoardState(Size2DInt size)
            : this(size, new Vector2Int(0, 0), new Vector2Int(size.width - 1, size.height - 1))
        {
        }

        public BoardState(Size2DInt size, Vector2Int minVisibleBounds, Vector2Int maxVisibleBounds)
        {
            Size = size;
            MinVisibleBounds = minVisibleBounds;
            MaxVisibleBounds = maxVisibleBounds;
            _tiles = new Tile[size.width * size.height];

            // Off-board until the level places the moshling or a creep destroys something.
            MoshlingLastPosition = new Vector2Int(-1, -1);
            DestroyedDigTargetPosition = new Vector2Int(-1, -1);
            DestroyedDroppablePosition = new Vector2Int(-1, -1);
            DestroyedDroppableType = GemType.NONE;

            LockedTiles = new Dictionary<Tile, int>();
            GlumpSpawnTilesAboutToSpawn = new List<Tile>();
        }

        public Size2DInt Size { get; private set; }

        public Vector2Int MinVisibleBounds { get; private set; }

        public Vector2Int MaxVisibleBounds { get; private set; }

        public IEnumerable<Tile> VisibleTiles
        {
            get { return this.Where(TileIsVisible); }
        }

        /// <summary>
        /// The bottom row (largest y) that has a tile able to hold gems; droppables are collected
        /// there.
        /// </summary>
        public int LowestValidTileY
        {
            get
            {
                if (_lowestValidTileY < 0)
                {
                    foreach (Tile tile in this)
                    {
                        if (tile.CanHoldGems && tile.Position.y > _lowestValidTileY)
                        {
                            _lowestValidTileY = tile.Position.y;
                        }
                    }
                }
                return _lowestValidTileY;
            }
        }

        public Dictionary<Tile, int> LockedTiles { get; set; }

        public List<Tile> GlumpSpawnTilesAboutToSpawn { get; set; }

        public GlumpGem GlumpWhoDestroyedMoshling { get; set; }

        public HomeVictoryGem HomeVictoryGem { get; set; }

        public DroppableMoshlingGem DroppableMoshlingGem { get; set; }

        public Vector2Int MoshlingLastPosition { get; set; }

        public Vector2Int DestroyedDigTargetPosition { get; set; }

        public Vector2Int DestroyedDroppablePosition { get; set; }

        public GemType DestroyedDroppableType { get; set; }

        public Tile CreateTileAt(Vector2Int position, int index, TileType type)
        {
            Tile tile = new Tile(this, index, type, position);
            _tiles[index] = tile;
            _lowestValidTileY = -1;
            return tile;
        }

        /// <summary>
        /// Null for a position off the board.
        /// </summary>
        public Tile GetTileAt(Vector2Int position)
        {
            if (!IsValidPosition(position))
            {
                return null;
            }
            return _tiles[position.y * Size.width + position.x];
        }

        public bool IsValidPosition(Vector2Int position)
        {
            return position.x >= 0 && position.x < Size.width && position.y >= 0 && position.y < Size.height;
        }

        public bool TileIsVisible(Tile tile)
        {
            if (tile == null)
            {
                return false;
            }
            Vector2Int position = tile.Position;
            return position.x >= MinVisibleBounds.x && position.x <= MaxVisibleBounds.x
                && position.y >= MinVisibleBounds.y && position.y <= MaxVisibleBounds.y;
        }

        /// <summary>
        /// The orthogonal neighbours of the given tiles that are not themselves given, each once,
        /// in a fixed order (given order, then up, down, left, right), so random picks from the
        /// result replay the same.
        /// </summary>
        public List<Tile> GetAdjacentTilesForCollectionOfTiles(IEnumerable<Tile> tiles)
        {
            HashSet<Tile> given = new HashSet<Tile>(tiles.Where(tile => tile != null));
            HashSet<Tile> added = new HashSet<Tile>();
            List<Tile> result = new List<Tile>();
            foreach (Tile tile in tiles)
            {
                if (tile == null)
                {
                    continue;
                }
                foreach (Tile adjacent in tile.AdjacentTiles)
                {
                    if (!given.Contains(adjacent) && added.Add(adjacent))
                    {
                        result.Add(adjacent);
                    }
                }
            }
            return result;
        }

        public int GetNumberOfGemsOfType(GemType type)
        {
            int count = 0;
            foreach (Tile tile in this)
            {
                if (tile.HasGem && tile.Gem.Type == type)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Deep copy: tiles and gems are cloned (ids kept), portals re-linked, and the locked
        /// tiles, spawn list and the special gems they name are mapped onto the copies.
        /// </summary>
        public BoardState Clone()
        {
            BoardState clone = new BoardState(Size, MinVisibleBounds, MaxVisibleBounds);
            foreach (Tile tile in this)
            {
                clone._tiles[tile.Index] = tile.Clone(clone);
            }

            foreach (Tile tile in this)
            {
                Tile tileClone = clone._tiles[tile.Index];
                if (tile.EntrancePortal != null)
                {
                    tileClone.EntrancePortal = new Tile.PortalData(clone._tiles[tile.EntrancePortal.Other.Index], tile.EntrancePortal.PortalIndex);
                }
                if (tile.ExitPortal != null)
                {
                    tileClone.ExitPortal = new Tile.PortalData(clone._tiles[tile.ExitPortal.Other.Index], tile.ExitPortal.PortalIndex);
                }
            }

            if (LockedTiles != null)
            {
                clone.LockedTiles = new Dictionary<Tile, int>();
                foreach (KeyValuePair<Tile, int> locked in LockedTiles)
                {
                    clone.LockedTiles.Add(clone._tiles[locked.Key.Index], locked.Value);
                }
            }
            if (GlumpSpawnTilesAboutToSpawn != null)
            {
                clone.GlumpSpawnTilesAboutToSpawn = GlumpSpawnTilesAboutToSpawn.Select(tile => clone._tiles[tile.Index]).ToList();
            }

            clone.GlumpWhoDestroyedMoshling = clone.FindGemClone(GlumpWhoDestroyedMoshling);
            clone.HomeVictoryGem = clone.FindGemClone(HomeVictoryGem);
            clone.DroppableMoshlingGem = clone.FindGemClone(DroppableMoshlingGem);

            clone.MoshlingLastPosition = MoshlingLastPosition;
            clone.DestroyedDigTargetPosition = DestroyedDigTargetPosition;
            clone.DestroyedDroppablePosition = DestroyedDroppablePosition;
            clone.DestroyedDroppableType = DestroyedDroppableType;
            return clone;
        }

        /// <summary>
        /// The gem on this board with the same id as the given one, or null when it is not on the
        /// board.
        /// </summary>
        private T FindGemClone<T>(T gem) where T : Gem
        {
            if (gem == null)
            {
                return null;
            }
            foreach (Tile tile in this)
            {
                if (tile.HasGem && tile.Gem.Id == gem.Id)
                {
                    return tile.Gem as T;
                }
            }
            return null;
        }

        public void RecordData(global::Recording.Recording recording)
        {
            recording.AddRecordedBoardState(new RecordedBoardState(this));
        }

        public IEnumerator<Tile> GetEnumerator()
        {
            foreach (Tile tile in _tiles)
            {
                if (tile != null)
                {
                    yield return tile;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
