namespace Match3
{
    /// <summary>
    /// The source creep grows from; it cannot be destroyed.
    /// </summary>
    public class CreepSpawner : StaticGem
    {
        public CreepSpawner(int id)
            : base(id)
        {
        }

        public override GemType Type
        {
            get { return GemType.CREEP_SPAWNER; }
        }

        public override bool CanBeDestroyed { get { return false; } }

        public override Gem Clone()
        {
            return new CreepSpawner(Id);
        }
    }
}
