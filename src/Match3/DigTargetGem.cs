using System.Collections.Generic;
using CommonTypes;

namespace Match3
{
    /// <summary>
    /// A jellypeno buried in the dirt of a dig level. A match next to it or a clear that reaches
    /// it frees it: it reports SpecialGemActivatedEvent and its tile is cleared.
    /// </summary>
    public class DigTargetGem : StaticGem
    {
        public DigTargetGem(int id)
            : base(id)
        {
        }

        public override GemType Type
        {
            get { return GemType.DIG_TARGET; }
        }

        public override Gem Clone()
        {
            return new DigTargetGem(Id);
        }

        public override void Activate(GemColor triggeringGemColor, BoardState boardState, ICollection<Tile> tilesToClear, ICollection<Tile> tilesToDamageAdjacentTo, EventHub eventHub)
        {
            if (Tile == null)
            {
                return;
            }
            eventHub.EmitEvent(new SpecialGemActivatedEvent(this, Tile.Position));
            if (!tilesToClear.Contains(Tile))
            {
                tilesToClear.Add(Tile);
            }
        }
    }
}
