/*
 * Base for colorless merge gems that can be shuffled but never destroyed or used in a wild-card
 * swap.
 */
using UnityEngine;

namespace Match3
{
    public abstract class SuperMergeGem : TypeMatchedGem
    {
        public SuperMergeGem(int id)
            : base(GemColor.NOT_APPLICABLE, id)
        { }

        /// <summary>
        /// Since color is NOT_APPLICABLE, matching goes by type alone: two SMALL_SUPER_MERGE gems
        /// match each other.
        /// </summary>
        public override bool Matches(Gem other)
        {
            // Does this thing match this thing?
            return Type == other.Type;
        }

        public override bool CanBeDestroyed { get { return false; } }
        public override bool CanBeWildCardSwapped { get { return false; } }
        public override bool CanBeShuffled { get { return true; } }

    }
}
