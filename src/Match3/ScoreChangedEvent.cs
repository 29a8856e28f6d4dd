/*
 * Per-player game event for a score change: the delta, the new total, a board cell and a gem
 * colour.
 */
using CommonTypes;

namespace Match3
{

    public class ScoreChangedEvent : PerPlayerGameChangedEvent
    {
        public ScoreChangedEvent(Player player, int scoreDelta, int totalScore, Vector2Int position, GemColor gemColor): base(player)
        {
            ScoreDelta = scoreDelta;
            TotalScore = totalScore;
            Position = position;
            GemColor = gemColor;
        }

        public int ScoreDelta { get; private set; }
        public int TotalScore { get; private set; }
        public Vector2Int Position { get; private set; }
        public GemColor GemColor { get; private set; }

        public override string ToString()
        {
            // A delta of 50 and a total of 1200 render as 'Score changed +50 Total Score: 1200 @
            // ...', with the cell and colour last.
            return string.Format("Score changed +{0} Total Score: {1} @ {2} (col {3})", ScoreDelta, TotalScore, Position, GemColor);
        }
    }
}
