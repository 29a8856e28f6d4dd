using System.Collections.Generic;
using CommonTypes;

namespace Match3
{
    /// <summary>
    /// The moshling at the bottom of a dig level. Freeing it like a jellypeno reports the
    /// SpecialGemActivatedEvent that wins the level.
    /// </summary>
    public class DigVictoryGem : StaticGem
    {
        public DigVictoryGem(int id)
            : base(id)
        {
        }

        public override GemType Type
        {
            get { return GemType.DIG_VICTORY; }
        }

        public override Gem Clone()
        {
            return new DigVictoryGem(Id);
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
