namespace Match3
{
    /// <summary>
    /// A coloured enemy that walks towards the moshling on home levels. It matches its colour;
    /// armour (lives above 1) is stripped one hit at a time before a match or clear removes it.
    /// Only automatic swaps move it.
    /// </summary>
    public class GlumpGem : Gem
    {
        private int _lives;

        public GlumpGem(int lives, GemColor color, int id)
            : base(color, id)
        {
            _lives = lives;
        }

        public bool HasGlumpCapturedMoshling { get; set; }

        public override GemType Type
        {
            get
            {
                switch (_lives)
                {
                    case 4:
                        return GemType.GLUMP_4_LIVES;
                    case 3:
                        return GemType.GLUMP_3_LIVES;
                    case 2:
                        return GemType.GLUMP_2_LIVES;
                    default:
                        return _lives > 4 ? GemType.GLUMP_4_LIVES : GemType.GLUMP;
                }
            }
        }

        public override bool CanBeShuffled { get { return false; } }

        /// <summary>
        /// Strips armour; never below one life (the last one goes with the gem).
        /// </summary>
        public void Damage(int damageValue)
        {
            _lives -= damageValue;
            if (_lives < 1)
            {
                _lives = 1;
            }
        }

        public override Gem Clone()
        {
            return new GlumpGem(_lives, Color, Id) { HasGlumpCapturedMoshling = HasGlumpCapturedMoshling, AutoActivates = AutoActivates };
        }
    }
}
