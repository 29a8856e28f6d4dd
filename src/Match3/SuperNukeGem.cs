/*
 * Colorless special gem of type SUPER_NUKE that is flagged to activate by itself and is wild for
 * every swap. When it is swapped it takes its partner's color and activates. Activation runs the
 * base behaviour and then queues every visible tile whose gem can be destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonTypes;

namespace Match3
{
    public class SuperNukeGem : SpecialGem
    {
        public SuperNukeGem(int id)
            : base(GemColor.NOT_APPLICABLE, id)
        {
            AutoActivates = true;
        }

        public override GemType Type 
        {
            get { return GemType.SUPER_NUKE; }
        }

        /// <summary>
        /// Lets SwapFinder.IsValidForWildSwaps accept a swap with this gem, unless either gem
        /// cannot be matched or cannot be wild-card swapped.
        /// </summary>
        public override bool IsWildForAllSwaps { get { return true; } }

        public override Gem Clone()
        {
            return new SuperNukeGem(Id);
        }

        public override void WasSwapped(BoardState boardState, Gem swappedWith,
            ICollection<Tile> tilesToClear, ICollection<Tile> tilesToDamageAdjacentTo, EventHub eventHub)
        {
            Color = swappedWith.Color;
            Activate(Color, boardState, tilesToClear, tilesToDamageAdjacentTo, eventHub);
        }

        public override void Activate(GemColor triggeringGemColor, BoardState boardState,
            ICollection<Tile> tilesToClear, ICollection<Tile> tilesToDamageAdjacentTo, EventHub eventHub)
        {
            base.Activate(triggeringGemColor, boardState, tilesToClear, tilesToDamageAdjacentTo, eventHub);

            // Empty tiles are skipped, and so are gems that report CanBeDestroyed as false, such
            // as walls and super-merge gems.
            foreach (Tile t in boardState.VisibleTiles)
            {
                if (t.HasGem && t.Gem.CanBeDestroyed)
                {
                    tilesToClear.Add(t);
                }
            }
        }
    }    
}
