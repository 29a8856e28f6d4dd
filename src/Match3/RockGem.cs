namespace Match3
{
    /// <summary>
    /// Dirt on dig levels: removed by the first match next to it or clear that reaches it.
    /// </summary>
    public class RockGem : StaticGem
    {
        public RockGem(int id)
            : base(id)
        {
        }

        public override GemType Type
        {
            get { return GemType.ROCK; }
        }

        public override Gem Clone()
        {
            return new RockGem(Id);
        }
    }
}
