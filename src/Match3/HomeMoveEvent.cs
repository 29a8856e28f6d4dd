/*
 * Board-change event giving a gem color and a position. ToString prints them as a line saying the
 * gem there caused a home move.
 */
using CommonTypes;

namespace Match3
{
	public class HomeMoveEvent : BoardChangedEvent
	{
		public HomeMoveEvent(GemColor colour, Vector2Int position)
		{
			Colour = colour;
			Position = position;
		}

		public override string ToString()
		{
			return string.Format("Gem @ {0} caused home move, colour {1}", Position, Colour);
		}

		public GemColor Colour { get; private set; }

		public Vector2Int Position { get; private set; }
	}
}
