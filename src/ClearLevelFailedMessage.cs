/*
 * Chooses the clear-level fail message key from the remaining clearable tile count, compared
 * against the configured goop threshold.
 */
using Match3;

public class ClearLevelFailedMessage : LevelFailedMessage
{
	private ClearLevelModeInfo _levelModeInfo;

	public ClearLevelFailedMessage(ClearLevelModeInfo levelModeInfo)
	{
		_levelModeInfo = levelModeInfo;
	}

    public void ApplyEndOfLevelProgressMessage(UILabel label)
    {
		int clearableGoopRemaining = _levelModeInfo.ClearableTilesRemaining;
		if (clearableGoopRemaining > SelfInstantiatingSingleton<LevelFailedMessageConfig>.Instance.ClearGoopThreshold)
		{
			label.locaKey = "LEVEL_FAILED_CLEAR";
		}
		else if (clearableGoopRemaining == 1)
		{
			label.locaKey = "LEVEL_FAILED_CLEAR_PROGRESS_1";
		}
		else
		{
			// Covers 0 and 2 through the threshold; with threshold 10 and 3 tiles left, the count
			// 3 is formatted into the label.
			label.locaKey = "LEVEL_FAILED_CLEAR_PROGRESS_2_PLUS";
			label.FormatFromLocaKey(clearableGoopRemaining);
		}
    }
}
