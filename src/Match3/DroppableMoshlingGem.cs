namespace Match3
{
    /// <summary>
    /// The moshling brought down on drop levels once every droppable target is met; collected
    /// at the bottom like the other droppables.
    /// </summary>
    public class DroppableMoshlingGem : DroppableGem
    {
        public DroppableMoshlingGem(int id)
            : base(0, id)
        {
        }

        public override GemType Type
        {
            get { return GemType.DROPPABLE_MOSHLING; }
        }

        public override Gem Clone()
        {
            return new DroppableMoshlingGem(Id);
        }
    }
}
