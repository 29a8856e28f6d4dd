using System.Collections.Generic;
using CommonTypes;

namespace Match3
{
    /// <summary>
    /// Base of gems that clear part of the board when activated. Activation reports
    /// SpecialGemActivatedEvent (scored, sounded, and the dig win); each subclass then adds the
    /// tiles it clears, its own tile included.
    /// </summary>
    public abstract class SpecialGem : Gem
    {
        protected SpecialGem(GemColor color, int id)
            : base(color, id)
        {
        }

        public override bool IsSpecialGem()
        {
            return true;
        }

        public override void Activate(GemColor triggeringGemColor, BoardState boardState, ICollection<Tile> tilesToClear, ICollection<Tile> tilesToDamageAdjacentTo, EventHub eventHub)
        {
            eventHub.EmitEvent(new SpecialGemActivatedEvent(this, Tile != null ? Tile.Position : new Vector2Int(-1, -1)));
        }

        /// <summary>
        /// Adds the visible tiles of row y (all columns).
        /// </summary>
        protected static void AddRow(BoardState boardState, int y, ICollection<Tile> tiles)
        {
            for (int x = boardState.MinVisibleBounds.x; x <= boardState.MaxVisibleBounds.x; x++)
            {
                AddIfVisible(boardState, new Vector2Int(x, y), tiles);
            }
        }

        /// <summary>
        /// Adds the visible tiles of column x (all rows).
        /// </summary>
        protected static void AddColumn(BoardState boardState, int x, ICollection<Tile> tiles)
        {
            for (int y = boardState.MinVisibleBounds.y; y <= boardState.MaxVisibleBounds.y; y++)
            {
                AddIfVisible(boardState, new Vector2Int(x, y), tiles);
            }
        }

        /// <summary>
        /// Adds the visible tiles of the size x size square centred on the position.
        /// </summary>
        protected static void AddSquare(BoardState boardState, Vector2Int centre, int size, ICollection<Tile> tiles)
        {
            int reach = size / 2;
            for (int y = centre.y - reach; y <= centre.y + reach; y++)
            {
                for (int x = centre.x - reach; x <= centre.x + reach; x++)
                {
                    AddIfVisible(boardState, new Vector2Int(x, y), tiles);
                }
            }
        }

        protected static void AddIfVisible(BoardState boardState, Vector2Int position, ICollection<Tile> tiles)
        {
            Tile tile = boardState.GetTileAt(position);
            if (tile != null && boardState.TileIsVisible(tile) && !tiles.Contains(tile))
            {
                tiles.Add(tile);
            }
        }

        /// <summary>
        /// Adds this gem's own tile, so a gem activated in a chain is removed with its clear.
        /// </summary>
        protected void AddOwnTile(ICollection<Tile> tiles)
        {
            if (Tile != null && !tiles.Contains(Tile))
            {
                tiles.Add(Tile);
            }
        }
    }
}
