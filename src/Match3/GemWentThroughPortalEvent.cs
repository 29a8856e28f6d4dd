using CommonTypes;

#if ENABLE_MOSHI
using Moshi;
#endif

namespace Match3
{
	public class GemWentThroughPortalEvent : BoardChangedEvent
	{
		public enum Cause
		{
			Fall,
			Swap
		}
		
		public GemWentThroughPortalEvent(Gem gem, Vector2Int portalEntrancePosition, Vector2Int portalExitPosition, Cause cause, bool firstUse = false)
		{
			GemInfo = new GemInfo(gem);
			PortalEntrancePosition = portalEntrancePosition;
			PortalExitPosition = portalExitPosition;
			CauseOfPortal = cause;
			FirstPortalUseThisTurn = firstUse;
			Direction = portalEntrancePosition.y < portalExitPosition.y 
				? new Vector2Int(0, 1)
				: new Vector2Int(0, -1);
		}

		public GemInfo GemInfo { get; private set; }
		public Vector2Int PortalEntrancePosition { get; private set; }
		public Vector2Int PortalExitPosition { get; private set; }
		public Cause CauseOfPortal { get; private set; }
		public Vector2Int Direction { get; private set; }
		public bool FirstPortalUseThisTurn { get; private set; }
		public override string ToString() { return $"Gem went through portal. Gem: {GemInfo}, from position: {PortalEntrancePosition} to: {PortalExitPosition}"; }
	}
}
