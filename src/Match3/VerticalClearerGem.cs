/*
 * Clears the column of the gem's tile when activated. The base reports the activation event, then
 * the gem's own tile and each visible tile of that column are added to the clear set, skipping
 * tiles already there.
 */
using System.Collections.Generic;

namespace Match3
{
    /// <summary>
    /// Made from a line of four in a row; clears its whole column when activated.
    /// </summary>
    public class VerticalClearerGem : SpecialGem
    {
        public VerticalClearerGem(GemColor color, int id)
            : base(color, id)
        {
        }

        public override GemType Type
        {
            get { return GemType.VERTICAL_CLEARER; }
        }

        public override bool IsWildForSpecialSwaps { get { return true; } }

        public override Gem Clone()
        {
            return new VerticalClearerGem(Color, Id) { AutoActivates = AutoActivates };
        }

        public override void Activate(GemColor triggeringGemColor, BoardState boardState, ICollection<Tile> tilesToClear, ICollection<Tile> tilesToDamageAdjacentTo, EventHub eventHub)
        {
            base.Activate(triggeringGemColor, boardState, tilesToClear, tilesToDamageAdjacentTo, eventHub);
            // Added first because AddColumn takes only visible tiles, so the gem's own tile is
            // cleared even when hidden.
            AddOwnTile(tilesToClear);
            if (Tile != null)
            {
                AddColumn(boardState, Tile.Position.x, tilesToClear);
            }
        }
    }
}
