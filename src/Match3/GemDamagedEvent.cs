/*
 * Records damage to a gem: a GemInfo of it, its tile's position and a cause from GemRemovedEvent's
 * enum. The gem must be on a tile when this is built.
 */
namespace Match3
{
	public class GemDamagedEvent : BoardChangedEvent
	{
		public GemDamagedEvent(Gem gemToDamage, GemRemovedEvent.CauseOfRemoval cause) {
			DamagedGemInfo = new GemInfo(gemToDamage);
			GemPosition = gemToDamage.Tile.Position;
			Cause = cause;
		}
		public GemRemovedEvent.CauseOfRemoval Cause { get; private set; }

		public GemInfo DamagedGemInfo { get; private set; }

		public CommonTypes.Vector2Int GemPosition { get; private set; }

		public override string ToString()
		{
			return string.Format(@"Gems Damaged {0} @ {1} (Cause: {2})", DamagedGemInfo, GemPosition, Cause);
		}
    }
}
