namespace Match3
{
    /// <summary>
    /// The moshling walking home along the path on home levels. Only the level mode moves it
    /// (automatic swaps, also onto empty path tiles); nothing matches, shuffles or destroys it.
    /// </summary>
    public class HomeVictoryGem : Gem
    {
        public HomeVictoryGem(int id)
            : base(GemColor.NOT_APPLICABLE, id)
        {
        }

        public override GemType Type
        {
            get { return GemType.HOME_TARGET; }
        }

        public override bool CanFall { get { return false; } }

        public override bool CanBeShuffled { get { return false; } }

        public override bool CannotBeMatched { get { return true; } }

        public override bool CanBeDestroyed { get { return false; } }

        public override bool CanBeWildCardSwapped { get { return false; } }

        public override bool CanBeSwappedWithNothing { get { return true; } }

        public override bool Matches(Gem other)
        {
            return false;
        }

        public override Gem Clone()
        {
            return new HomeVictoryGem(Id);
        }
    }
}
