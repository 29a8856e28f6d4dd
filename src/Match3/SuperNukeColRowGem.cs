/*
 * Special gem of type NUKE_ROWCOL that is flagged to activate by itself and never matches another
 * gem. When it is swapped it takes its partner's color and activates with that color. Activation
 * runs the base SpecialGem behaviour and then queues the gem's own tile for clearing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonTypes;

namespace Match3
{
    public class SuperNukeColRowGem : SpecialGem
    {
        public SuperNukeColRowGem(GemColor color, int id)
            : base(color, id)
        {
            AutoActivates = true;
        }

        public override GemType Type
        {
            get
            {
                return GemType.NUKE_ROWCOL;
            }
        }

        public override bool Matches(Gem other)
        {
            return false;
        }

        public override Gem Clone()
        {
            return new SuperNukeColRowGem(Color, Id);
        }

        public override void WasSwapped(BoardState boardState, Gem swappedWith, 
            ICollection<Tile> tilesToClear, ICollection<Tile> tilesToDamageAdjacentTo, EventHub eventHub)
        {
            // Color is set first because Activate receives it as the triggering color.
            Color = swappedWith.Color;
            Activate(Color, boardState, tilesToClear, tilesToDamageAdjacentTo, eventHub);
        }

        public override void Activate(GemColor triggeringGemColor, BoardState boardState,
            ICollection<Tile> tilesToClear, ICollection<Tile> tilesToDamageAdjacentTo, EventHub eventHub)
        {
            base.Activate(triggeringGemColor, boardState, tilesToClear, tilesToDamageAdjacentTo, eventHub);

            // Queues the gem's own tile, alongside whatever tiles the base step adds.
            tilesToClear.Add(this.Tile);
        }
    }
}
