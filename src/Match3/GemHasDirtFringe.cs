/*
 * Board-change event tying a GemInfo of a gem to one of four compass directions, North, East,
 * South or West, given as its dirt fringe side.
 */
namespace Match3
{
	public class GemHasDirtFringe : BoardChangedEvent
	{
		public GemHasDirtFringe(Gem gem, Direction direction)
		{
			GemInfo = new GemInfo(gem);
			DirtFringeDirection = direction;
		}

		public enum Direction
		{
			North,
			East,
			South,
			West
		}

		public GemInfo GemInfo { get; private set; }

		public Direction DirtFringeDirection { get; private set; }

		public override string ToString()
		{
			return string.Format(@"Gem {0} Has Dirt Fringe at {1}", GemInfo.GemRef, DirtFringeDirection);
		}
    }
}
