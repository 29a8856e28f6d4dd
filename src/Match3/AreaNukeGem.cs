using System.Collections.Generic;

namespace Match3
{
    /// <summary>
    /// Left where a nuke was swapped with an area gem. The swap has already turned every gem of
    /// the area gem's colour into an auto-activating area gem, so this one clears only its own
    /// tile.
    /// </summary>
    public class AreaNukeGem : SpecialGem
    {
        public AreaNukeGem(GemColor color, int id)
            : base(color, id)
        {
        }

        public override GemType Type
        {
            get { return GemType.AREA_NUKE; }
        }

        public override bool Matches(Gem other)
        {
            return false;
        }

        public override Gem Clone()
        {
            return new AreaNukeGem(Color, Id) { AutoActivates = AutoActivates };
        }

        public override void Activate(GemColor triggeringGemColor, BoardState boardState, ICollection<Tile> tilesToClear, ICollection<Tile> tilesToDamageAdjacentTo, EventHub eventHub)
        {
            base.Activate(triggeringGemColor, boardState, tilesToClear, tilesToDamageAdjacentTo, eventHub);
            AddOwnTile(tilesToClear);
        }
    }
}
