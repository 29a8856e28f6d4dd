namespace Match3
{
    /// <summary>
    /// A coloured gem with a countdown: every successful player swap takes one off, and a bomb
    /// reaching 0 ends the level. Matching it removes it like a normal gem.
    /// </summary>
    public class BombGem : Gem
    {
        public const int INITIAL_TURNS = 10;

        public BombGem(GemColor color, int id)
            : this(color, id, INITIAL_TURNS)
        {
        }

        private BombGem(GemColor color, int id, int turnsRemaining)
            : base(color, id)
        {
            TurnsRemaining = turnsRemaining;
        }

        public int TurnsRemaining { get; private set; }

        public override GemType Type
        {
            get { return GemType.BOMB; }
        }

        public void DecrementCounter()
        {
            if (TurnsRemaining > 0)
            {
                TurnsRemaining--;
            }
        }

        public override Gem Clone()
        {
            return new BombGem(Color, Id, TurnsRemaining) { AutoActivates = AutoActivates };
        }
    }
}
