/*
 * Chooses the score-level fail message key from the points short of the target, formatting the
 * shortfall in when it is within the threshold, e.g. 1500 short with a threshold of 2000.
 */
using Match3;

public class ScoreLevelFailedMessage : LevelFailedMessage
{
	private ScoreLevelModeInfo _scoreLevelModeInfo;

	public ScoreLevelFailedMessage(ScoreLevelModeInfo scoreLevelModeInfo)
	{
		_scoreLevelModeInfo = scoreLevelModeInfo;
	}

    public void ApplyEndOfLevelProgressMessage(UILabel label)
    {
		int scorePointsRemaining = _scoreLevelModeInfo.ScoreTarget - _scoreLevelModeInfo.TotalScore;
		if (scorePointsRemaining > SelfInstantiatingSingleton<LevelFailedMessageConfig>.Instance.ScoreThreshold)
		{
			label.locaKey = "LEVEL_FAILED_SCORE";
		}
		else
		{
			label.locaKey = "LEVEL_FAILED_SCORE_PROGRESS";
			label.FormatFromLocaKey(scorePointsRemaining);
		}
    }
}
