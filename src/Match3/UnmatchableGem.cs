/*
 * Colorless gem that never matches and holds a health count. Its reported type drops as health
 * falls, and Damage reports when the health is used up.
 */
using System;
using CommonTypes;

namespace Match3
{
    public class UnmatchableGem : Gem
    {
        protected int _health;

        public UnmatchableGem(int health, int id)
            : base(GemColor.NOT_APPLICABLE, id)
        {
            _health = health;
        }
        
        public override Gem Clone()
        {
            return new UnmatchableGem(_health, Id);
        }

        public override GemType Type 
        {
            get 
            {
                // Health 3 maps to UNMATCHABLE_3_LIVES and 2 to UNMATCHABLE_2_LIVES; 1, 0 and any
                // value above 3 fall back to UNMATCHABLE.
                switch (_health)
                {
                    case 3:
                        return GemType.UNMATCHABLE_3_LIVES;
                    case 2:
                        return GemType.UNMATCHABLE_2_LIVES;
                    case 1:
                        return GemType.UNMATCHABLE;
                    default:
                        return GemType.UNMATCHABLE;
                }
            }
        }

        public override bool CannotBeMatched { get { return true; } }

        public override bool Matches(Gem other)
        {
            return false;
        }

        /// <summary>
        /// Returns true once health reaches zero or below and clamps it to 0. For example, health 2
        /// hit for 3 gives -1, which is stored as 0, and the call returns true.
        /// </summary>
        public bool Damage(int damageValue)
        {
            _health -= damageValue;
            if (_health <= 0)
            {
                _health = 0;
                return true;
            }
            return false;
        }
    }
}
