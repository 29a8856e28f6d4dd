namespace Match3
{
    /// <summary>
    /// Merge piece that matches only other LARGE_SUPER_MERGE pieces.
    /// </summary>
    public class LargeSuperMergeGem : SuperMergeGem
    {
        public LargeSuperMergeGem(int id)
            : base(id)
        { }

        public override GemType Type 
        {
            get { return GemType.LARGE_SUPER_MERGE; }
        }

        public override Gem Clone()
        {
            return new LargeSuperMergeGem(Id);
        }
    }
}
