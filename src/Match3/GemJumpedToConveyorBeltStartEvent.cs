using CommonTypes;

#if ENABLE_MOSHI
using Moshi;
#endif

namespace Match3
{
	public class GemJumpedToConveyorBeltStartEvent : BoardChangedEvent
	{
		public GemJumpedToConveyorBeltStartEvent(
			Gem gem, Vector2Int startPosition, Vector2Int endPosition, Vector2Int direction)
		{
			GemInfo = new GemInfo(gem);
			StartPosition = startPosition;
			EndPosition = endPosition;
			Direction = direction;
		}

		public GemInfo GemInfo { get; private set; }
		public Vector2Int StartPosition { get; private set; }
		public Vector2Int EndPosition { get; private set; }
		public Vector2Int Direction { get; private set; }
		public override string ToString() { return $"Gem jumped to conveyor belt start. Gem: {GemInfo}, from position: {StartPosition} to: {EndPosition}"; }
	}
}
