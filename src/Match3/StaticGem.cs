/*
 * Base for colorless gems that never fall, are never shuffled and match nothing, so they stay
 * fixed in place on the board.
 */
using UnityEngine;
using CommonTypes;

namespace Match3
{
    public abstract class StaticGem : Gem
    {
        public StaticGem(int id)
            : base(GemColor.NOT_APPLICABLE, id)
        { }

        public override bool CanFall { get { return false; } }
        public override bool CannotBeMatched { get { return true; } }
        public override bool CanBeShuffled { get { return false; } }

        /// <summary>
        /// Returns false for every gem, even another static gem of the same type.
        /// </summary>
        public override bool Matches(Gem other)
        {
            return false;
        }
    }
}
