namespace Match3
{
    /// <summary>
    /// An immovable rock with 1 to 5 lives, worn down by matches next to it and by clears that
    /// reach it; its Type follows the lives left.
    /// </summary>
    public class BlockerGem : StaticGem
    {
        protected int _lives;

        public BlockerGem(int lives, int id)
            : base(id)
        {
            _lives = lives;
        }

        public override GemType Type
        {
            get
            {
                switch (_lives)
                {
                    case 5:
                        return GemType.BLOCKER_5_LIVES;
                    case 4:
                        return GemType.BLOCKER_4_LIVES;
                    case 3:
                        return GemType.BLOCKER_3_LIVES;
                    case 2:
                        return GemType.BLOCKER_2_LIVES;
                    default:
                        return _lives > 5 ? GemType.BLOCKER_5_LIVES : GemType.BLOCKER_1_LIFE;
                }
            }
        }

        /// <summary>
        /// True once no lives are left (lives never go below 0).
        /// </summary>
        public bool Damage(int damageValue)
        {
            _lives -= damageValue;
            if (_lives <= 0)
            {
                _lives = 0;
                return true;
            }
            return false;
        }

        public override Gem Clone()
        {
            return new BlockerGem(_lives, Id);
        }
    }
}
