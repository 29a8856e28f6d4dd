/*
 * Read-only score-mode snapshot of the target score and the total reached, with no ToString
 * override.
 */
using CommonTypes;

namespace Match3
{
    public class ScoreLevelModeInfo : LevelModeInfo
    {
        public ScoreLevelModeInfo(LevelDescription.LevelModeType levelModeType, int scoreTarget, int totalScore) : base(levelModeType)
        {
            ScoreTarget = scoreTarget;
            TotalScore = totalScore;
        }

        public int ScoreTarget { get; private set; }
        public int TotalScore { get; private set; }
    }
}
