namespace Match3
{
    /// <summary>
    /// Creep (gloop): spreads from its spawner onto a neighbouring tile each turn the player
    /// destroys none, and is worn down like a blocker.
    /// </summary>
    public class CreepGem : BlockerGem
    {
        public CreepGem(int lives, int id)
            : base(lives, id)
        {
        }

        public override GemType Type
        {
            get { return GemType.CREEP; }
        }

        public override Gem Clone()
        {
            return new CreepGem(_lives, Id);
        }
    }
}
