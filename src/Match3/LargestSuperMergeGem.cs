namespace Match3
{
    /// <summary>
    /// Merge piece that matches only other LARGEST_SUPER_MERGE pieces.
    /// </summary>
    public class LargestSuperMergeGem : SuperMergeGem
    {
        public LargestSuperMergeGem(int id)
            : base(id)
        { }

        public override GemType Type 
        {
            get { return GemType.LARGEST_SUPER_MERGE; }
        }

        public override Gem Clone()
        {
            return new LargestSuperMergeGem(Id);
        }
    }
}
