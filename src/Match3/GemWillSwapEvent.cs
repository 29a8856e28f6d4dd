/*
 * Board-change event carrying only the position a swap starts from.
 */
using CommonTypes;

namespace Match3
{
	public class GemWillSwapEvent : BoardChangedEvent
	{
		public GemWillSwapEvent(Vector2Int startingPosition)
		{
			StartingPosition = startingPosition;
		}

		public Vector2Int StartingPosition { get; private set; }
	}
}
