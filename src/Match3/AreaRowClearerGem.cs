/*
 * A special gem whose activation puts its own tile plus the three rows and three columns centred
 * on it into the clear set; Clone copies colour, id and AutoActivates.
 */
using System.Collections.Generic;

namespace Match3
{
    /// <summary>
    /// Made by swapping an area gem with a line clearer; clears the three rows and the three
    /// columns through itself.
    /// </summary>
    public class AreaRowClearerGem : SpecialGem
    {
        public AreaRowClearerGem(GemColor color, int id)
            : base(color, id)
        {
        }

        public override GemType Type
        {
            get { return GemType.AREA_ROW; }
        }

        public override Gem Clone()
        {
            // AutoActivates is carried over so a cloned board treats this gem the same way as the
            // original.
            return new AreaRowClearerGem(Color, Id) { AutoActivates = AutoActivates };
        }

        public override void Activate(GemColor triggeringGemColor, BoardState boardState, ICollection<Tile> tilesToClear, ICollection<Tile> tilesToDamageAdjacentTo, EventHub eventHub)
        {
            base.Activate(triggeringGemColor, boardState, tilesToClear, tilesToDamageAdjacentTo, eventHub);
            AddOwnTile(tilesToClear);
            if (Tile != null)
            {
                // For a gem at (4,2), offsets -1, 0 and 1 add rows 1, 2, 3 and columns 3, 4, 5.
                for (int offset = -1; offset <= 1; offset++)
                {
                    AddRow(boardState, Tile.Position.y + offset, tilesToClear);
                    AddColumn(boardState, Tile.Position.x + offset, tilesToClear);
                }
            }
        }
    }
}
