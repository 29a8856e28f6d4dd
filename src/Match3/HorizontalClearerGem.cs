/*
 * When activated, a horizontal clearer runs the shared special-gem handling, then adds its own
 * tile and every tile of its row to the clear set.
 */
using System.Collections.Generic;

namespace Match3
{
    /// <summary>
    /// Made from a line of four in a column; clears its whole row when activated.
    /// </summary>
    public class HorizontalClearerGem : SpecialGem
    {
        public HorizontalClearerGem(GemColor color, int id)
            : base(color, id)
        {
        }

        public override GemType Type
        {
            get { return GemType.HORIZONTAL_CLEARER; }
        }

        /// <summary>
        /// Because this is true, a swap of two such gems counts as valid even when it makes no
        /// match.
        /// </summary>
        public override bool IsWildForSpecialSwaps { get { return true; } }

        public override Gem Clone()
        {
            return new HorizontalClearerGem(Color, Id) { AutoActivates = AutoActivates };
        }

        public override void Activate(GemColor triggeringGemColor, BoardState boardState, ICollection<Tile> tilesToClear, ICollection<Tile> tilesToDamageAdjacentTo, EventHub eventHub)
        {
            base.Activate(triggeringGemColor, boardState, tilesToClear, tilesToDamageAdjacentTo, eventHub);
            AddOwnTile(tilesToClear);
            if (Tile != null)
            {
                // The gem's y position selects the row, so a gem at (2, 4) clears row 4.
                AddRow(boardState, Tile.Position.y, tilesToClear);
            }
        }
    }
}
