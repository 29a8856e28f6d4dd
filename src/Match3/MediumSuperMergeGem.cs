namespace Match3
{
    /// <summary>
    /// Merge piece that matches only other MEDIUM_SUPER_MERGE pieces.
    /// </summary>
    public class MediumSuperMergeGem : SuperMergeGem
    {
        public MediumSuperMergeGem(int id)
            : base(id)
        { }

        public override GemType Type 
        {
            get { return GemType.MEDIUM_SUPER_MERGE; }
        }

        public override Gem Clone()
        {
            return new MediumSuperMergeGem(Id);
        }
    }
}
