/*
 * Read-only snapshot of dig-mode progress; the constructor renames its inputs, remainingJellybenos
 * to JellybenosRemaining and squaresFromMoshling to RowsAwayFromMoshling, and stores the moshling
 * cell as given.
 */
using CommonTypes;

namespace Match3
{
    public class DigLevelModeInfo : LevelModeInfo
    {

        public DigLevelModeInfo(int remainingJellybenos, int squaresFromMoshling, Vector2Int moshlingPosition, LevelDescription.LevelModeType levelModeType) : base(levelModeType)
        {
            JellybenosRemaining = remainingJellybenos;
            RowsAwayFromMoshling = squaresFromMoshling;
            MoshlingPosition = moshlingPosition; 
        }

        public int JellybenosRemaining { get; private set; }
        public int RowsAwayFromMoshling { get; private set; }

        public Vector2Int MoshlingPosition { get; private set; }
    }
}
