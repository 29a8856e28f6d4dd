namespace Match3
{
    /// <summary>
    /// A coloured gem that joins matches but is not removed by them: each hit takes a life, and
    /// when the last one goes the board turns it into a normal gem of its colour.
    /// </summary>
    public class ExtraMatchesGem : Gem
    {
        private int _lives;

        public ExtraMatchesGem(GemColor color, int lives, int id)
            : base(color, id)
        {
            _lives = lives;
        }

        public override GemType Type
        {
            get { return GemType.EXTRA_MATCHES; }
        }

        /// <summary>
        /// Takes one life; true once none are left.
        /// </summary>
        public bool Damage()
        {
            if (_lives > 0)
            {
                _lives--;
            }
            return _lives <= 0;
        }

        public override Gem Clone()
        {
            return new ExtraMatchesGem(Color, _lives, Id) { AutoActivates = AutoActivates };
        }
    }
}
