/*
 * Read-only snapshot of clear-mode progress: the counts of clearable tiles and clearable lives
 * remaining. ToString renders it, so 5 and 9 give 'Clear (Tiles left: 5, Lives Left: 9)'.
 */
using CommonTypes;

namespace Match3
{
	public class ClearLevelModeInfo : LevelModeInfo
	{

        public ClearLevelModeInfo( int clearableTilesRemaining, int clearableLivesRemaining, LevelDescription.LevelModeType levelModeType) : base(levelModeType)
        {
            ClearableTilesRemaining = clearableTilesRemaining;
            ClearableLivesRemaining = clearableLivesRemaining;
        }

        public int ClearableTilesRemaining { get; private set; }
        public int ClearableLivesRemaining { get; private set; }

        public override string ToString()
        {
            return "Clear (Tiles left: " + ClearableTilesRemaining + ", Lives Left: " + ClearableLivesRemaining + ")";
        }
	}
}
