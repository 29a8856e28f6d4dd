using System.Collections.Generic;

namespace Match3
{
    /// <summary>
    /// Clears the size x size square around itself: 3 for AREA (made from L, T and cross
    /// matches), 5 for SUPER_AREA (two area gems swapped together).
    /// </summary>
    public class AreaGem : SpecialGem
    {
        private readonly int _size;

        public AreaGem(GemColor color, int id, int size)
            : base(color, id)
        {
            _size = size;
        }

        public override GemType Type
        {
            get { return _size == 5 ? GemType.SUPER_AREA : GemType.AREA; }
        }

        public override bool IsWildForSpecialSwaps { get { return Type == GemType.AREA; } }

        public override Gem Clone()
        {
            return new AreaGem(Color, Id, _size) { AutoActivates = AutoActivates };
        }

        public override void Activate(GemColor triggeringGemColor, BoardState boardState, ICollection<Tile> tilesToClear, ICollection<Tile> tilesToDamageAdjacentTo, EventHub eventHub)
        {
            base.Activate(triggeringGemColor, boardState, tilesToClear, tilesToDamageAdjacentTo, eventHub);
            AddOwnTile(tilesToClear);
            if (Tile != null)
            {
                AddSquare(boardState, Tile.Position, _size, tilesToClear);
            }
        }
    }
}
