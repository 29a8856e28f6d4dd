/*
 * Records one gem replaced by another at a given position. It keeps references to both gems, the
 * removed gem's type and color read at construction, a GemInfo of the replacement, a cause, and
 * whether to show the swap.
 */
using CommonTypes;

namespace Match3
{
	public class GemReplacedEvent : BoardChangedEvent
	{
		public enum CauseOfReplacement
		{
			SpecialGemAction,
			ExtraMatchDamaged,
			GlumpSpawn,
			MoshlingRespawn,
			Boost,
			BossAction,
			CreepInvasion,
			ReshuffleCheat
		}

		/// <summary>
		/// The parameter named causeOfRemoval holds a CauseOfReplacement. The removed gem must be
		/// non-null, as its Type and Color are read here.
		/// </summary>
		public GemReplacedEvent(Gem removed, Gem replacement, CauseOfReplacement causeOfRemoval, Vector2Int position, bool showVisually = true)
		{
			RemovedGem = new GemRef(removed);
			ReplacementGem = new GemRef(replacement);
			RemovedGemType = removed.Type;
			RemovedGemColor = removed.Color;
			ReplacementGemInfo = new GemInfo(replacement);
			Cause = causeOfRemoval;
			Position = position;
			ShowReplacementVisually = showVisually;
			// Starts null and changes only if a caller uses its public setter.
			SourceOfReplacementPosition = null;
		}

		public GemRef RemovedGem { get; private set; }

		public GemRef ReplacementGem { get; private set; }

		public GemType RemovedGemType { get; private set; }

		public GemColor RemovedGemColor { get; private set; }

		public GemInfo ReplacementGemInfo { get; private set; }

		public CauseOfReplacement Cause { get; private set; }

		public Vector2Int Position { get; private set; }

		public bool ShowReplacementVisually { get; private set; }

		public GemInfo SourceOfReplacementPosition { get; set; }

		public override string ToString()
		{
			return string.Format(@"Gems replaced: {0}, new gem: ({1}), cause: {2}, position: {3}", RemovedGem, ReplacementGemInfo, Cause, Position);
		}
    }
}
