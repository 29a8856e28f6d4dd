using System.Collections.Generic;

namespace Match3
{
    /// <summary>
    /// Made from a line of five or more. It carries a colour but never matches; it can be
    /// swapped with any gem and then clears every visible gem of that gem's colour. Set off
    /// any other way, it clears its own colour.
    /// </summary>
    public class NukeGem : SpecialGem
    {
        public NukeGem(int id, GemColor color)
            : base(color, id)
        {
        }

        public override GemType Type
        {
            get { return GemType.NUKE; }
        }

        protected override bool MatchesByColor { get { return false; } }

        public override bool Matches(Gem other)
        {
            return false;
        }

        public override bool IsWildForAllSwaps { get { return true; } }

        public override bool IsWildForSpecialSwaps { get { return true; } }

        public override Gem Clone()
        {
            return new NukeGem(Id, Color) { AutoActivates = AutoActivates };
        }

        public override void WasSwapped(BoardState boardState, Gem swappedWith, ICollection<Tile> tilesToClear, ICollection<Tile> tilesToDamageAdjacentTo, EventHub eventHub)
        {
            if (swappedWith == null)
            {
                return;
            }
            Activate(swappedWith.Color, boardState, tilesToClear, tilesToDamageAdjacentTo, eventHub);
        }

        public override void Activate(GemColor triggeringGemColor, BoardState boardState, ICollection<Tile> tilesToClear, ICollection<Tile> tilesToDamageAdjacentTo, EventHub eventHub)
        {
            base.Activate(triggeringGemColor, boardState, tilesToClear, tilesToDamageAdjacentTo, eventHub);
            GemColor colorToClear = IsRealColor(triggeringGemColor) ? triggeringGemColor : Color;
            AddOwnTile(tilesToClear);
            foreach (Tile tile in boardState.VisibleTiles)
            {
                if (tile.HasGem && tile.Gem != this && tile.Gem.Color == colorToClear && !tilesToClear.Contains(tile))
                {
                    tilesToClear.Add(tile);
                }
            }
        }
    }
}
