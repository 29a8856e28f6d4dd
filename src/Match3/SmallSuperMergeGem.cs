/*
 * Super-merge gem of type SMALL_SUPER_MERGE; Clone passes the same Id, so the copy stands for the
 * same gem.
 */
using UnityEngine;

namespace Match3
{
    public class SmallSuperMergeGem : SuperMergeGem
    {
        public SmallSuperMergeGem(int id)
            : base(id)
        { }

        public override GemType Type 
        {
            get { return GemType.SMALL_SUPER_MERGE; }
        }

        public override Gem Clone()
        {
            return new SmallSuperMergeGem(Id);
        }
    }
}
