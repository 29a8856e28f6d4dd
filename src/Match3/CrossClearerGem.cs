/*
 * When activated, a cross clearer runs the shared special-gem handling, then adds its own tile and
 * every tile of its row and of its column to the clear set; Clone keeps colour, Id and the
 * auto-activate flag.
 */
using System.Collections.Generic;

namespace Match3
{
    /// <summary>
    /// Made by swapping two line clearers together; clears its row and its column.
    /// </summary>
    public class CrossClearerGem : SpecialGem
    {
        public CrossClearerGem(GemColor color, int id)
            : base(color, id)
        {
        }

        public override GemType Type
        {
            get { return GemType.CROSS_CLEARER; }
        }

        public override Gem Clone()
        {
            return new CrossClearerGem(Color, Id) { AutoActivates = AutoActivates };
        }

        public override void Activate(GemColor triggeringGemColor, BoardState boardState, ICollection<Tile> tilesToClear, ICollection<Tile> tilesToDamageAdjacentTo, EventHub eventHub)
        {
            // The base special-gem activation runs before this gem adds any tiles of its own.
            base.Activate(triggeringGemColor, boardState, tilesToClear, tilesToDamageAdjacentTo, eventHub);
            AddOwnTile(tilesToClear);
            // A gem with no tile has no position, so there is no row or column to sweep.
            if (Tile != null)
            {
                // For example, a gem at (3, 5) sweeps row y = 5 and column x = 3.
                AddRow(boardState, Tile.Position.y, tilesToClear);
                AddColumn(boardState, Tile.Position.x, tilesToClear);
            }
        }
    }
}
