/*
 * Records a gem's removal: a GemInfo of it, its tile position if it had a tile, the cause, and
 * GemInfos of any gems the removal activated. ScoreController scores it by the removed gem's type
 * and cause.
 */
using System.Collections.Generic;
using CommonTypes;

namespace Match3
{
	public class GemRemovedEvent : BoardChangedEvent
	{
		public GemRemovedEvent(Gem gemRemoved, CauseOfRemoval causeOfRemoval, List<Gem> gemsActivatedFromThisRemoval = null)
		{
			RemovedGemInfo = new GemInfo(gemRemoved);
            // A gem with no tile leaves GemPosition at its default value.
            if (gemRemoved.Tile != null) {
                GemPosition = gemRemoved.Tile.Position;
            }
			Cause = causeOfRemoval;
			// The list is always created, so it is empty rather than null when no activated gems
			// are passed in. Null entries in the given list are skipped.
			GemsActivatedFromThisRemoval = new List<GemInfo>();
			if (gemsActivatedFromThisRemoval != null) {
				foreach (Gem gemActivated in gemsActivatedFromThisRemoval) {
					if (gemActivated != null) {
						GemsActivatedFromThisRemoval.Add(new GemInfo(gemActivated));
					}
				}
			}
		}

		public enum CauseOfRemoval
		{
			Match,
			SpecialGemAction,
			DroppableAtBottom,
			BlockerAdjacentToMatch,
			CreepInvasion,
			DestructiveMove,
			BoostAction,
			HammerBoost,
			MixOfSpecialGems,
			HeroMode1,
			HeroMode2,
			HeroMode3,
			MoshlingRespawn,
			MoshlingGotHome,
			RemovedToBecomeSuperGem,
			BossAction
		}

		public GemInfo RemovedGemInfo { get; private set; }

		/// <summary>
		/// Stays null unless a caller sets it after construction.
		/// </summary>
		public GemInfo GemThatCausedRemoval { get; set; }

		public List<GemInfo> GemsActivatedFromThisRemoval { get; private set; }

		public Vector2Int GemPosition { get; private set; }

		public CauseOfRemoval Cause { get; private set; }

		public override string ToString()
		{
			return string.Format(@"Gems Removed {0}, cause: {1}", RemovedGemInfo.GemRef, Cause);
		}
    }
}
