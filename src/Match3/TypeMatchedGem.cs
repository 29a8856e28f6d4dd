namespace Match3
{
    /// <summary>
    /// A gem that matches gems of the same Type whatever their colour.
    /// </summary>
    public abstract class TypeMatchedGem : Gem
    {
        protected TypeMatchedGem(GemColor color, int id)
            : base(color, id)
        {
        }

        public override bool Matches(Gem other)
        {
            return other != null && other.Type == Type;
        }
    }
}
