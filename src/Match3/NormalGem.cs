namespace Match3
{
    /// <summary>
    /// A plain coloured gem: matches gems of its colour and does nothing when hit.
    /// </summary>
    public class NormalGem : Gem
    {
        public NormalGem(GemColor color, int id)
            : base(color, id)
        {
        }

        public override GemType Type
        {
            get { return GemType.NORMAL; }
        }

        public override Gem Clone()
        {
            return new NormalGem(Color, Id) { AutoActivates = AutoActivates };
        }
    }
}
