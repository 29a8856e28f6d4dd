/*
 * Fixed gem of type WALL. Beyond the static rules it can never be destroyed, so a super nuke
 * passes over it.
 */
using System;
using CommonTypes;

namespace Match3
{
    public class WallGem : StaticGem
    {
        public WallGem(int id)
            : base(id)
        {

        }

        public override Gem Clone()
        {
            return new WallGem(Id);
        }

        public override GemType Type 
        {
            get { return GemType.WALL; }
        }

        public override bool CanBeDestroyed { get { return false; } }
    }
}
