namespace Match3
{
    /// <summary>
    /// A colourless piece to bring down to the bottom row, where the board collects it. It
    /// falls and can be swapped, but never matches and is not destroyed by clears.
    /// </summary>
    public class DroppableGem : Gem
    {
        private readonly int _index;

        /// <param name="index">1, 2 or 3 for DROPPABLE_1..DROPPABLE_3.</param>
        public DroppableGem(int index, int id)
            : base(GemColor.NOT_APPLICABLE, id)
        {
            _index = index;
        }

        public override GemType Type
        {
            get
            {
                switch (_index)
                {
                    case 2:
                        return GemType.DROPPABLE_2;
                    case 3:
                        return GemType.DROPPABLE_3;
                    default:
                        return GemType.DROPPABLE_1;
                }
            }
        }

        public override bool CannotBeMatched { get { return true; } }

        public override bool CanBeDestroyed { get { return false; } }

        public override bool CanBeShuffled { get { return false; } }

        public override bool Matches(Gem other)
        {
            return false;
        }

        public override Gem Clone()
        {
            return new DroppableGem(_index, Id);
        }
    }
}
