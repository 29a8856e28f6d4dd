/*
 * Read-only snapshot of drop-mode progress: per-item targets and drop counts, the moshling cell,
 * and its distance from the bottom, which arrives as lastTargetDistanceFromBottom.
 */
using System.Linq;
using CommonTypes;

namespace Match3
{
	public class DropLevelModeInfo : LevelModeInfo
	{

		public DropLevelModeInfo (int[] itemTargets, int[] itemsDropped, int lastTargetDistanceFromBottom, Vector2Int moshlingPosition, LevelDescription.LevelModeType levelModeType) : base(levelModeType)
		{
			// ToArray copies both arrays, so later edits by the caller don't leak in; a null array
			// throws here.
			ItemTargets = itemTargets.ToArray ();
			ItemsDropped = itemsDropped.ToArray ();
			MoshlingDistanceFromBottom = lastTargetDistanceFromBottom;
			MoshlingPosition = moshlingPosition;
		}

		public int[] ItemTargets { get; private set; }
		public int[] ItemsDropped { get; private set;}
		public int MoshlingDistanceFromBottom { get; private set; }
		public Vector2Int MoshlingPosition {get ; private set;}

        public override string ToString()
        {
            // Targets {3,2} and dropped {1,0} render as 'DropLevelModeInfo Targets: 3,2 Dropped:
            // 1,0'.
            return string.Format("DropLevelModeInfo Targets: {0} Dropped: {1}",
                string.Join(",", ItemTargets.Select((x) => x.ToString()).ToArray()),
                string.Join(",", ItemsDropped.Select((x) => x.ToString()).ToArray()));
        }
    }
}
