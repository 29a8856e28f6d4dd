using Match3;

public class DigLevelFailedMessage : LevelFailedMessage
{
	private DigLevelModeInfo _digLevelModeInfo;

	public DigLevelFailedMessage(DigLevelModeInfo digLevelModeInfo)
	{
		_digLevelModeInfo = digLevelModeInfo;
	}

	public void ApplyEndOfLevelProgressMessage(UILabel label)
	{
		// Above the threshold the generic text is shown. Exactly 0 and exactly 1 rows each have
		// their own text; the remaining values are formatted into the plural text.
		int digDistance = _digLevelModeInfo.RowsAwayFromMoshling;
		if (digDistance > SelfInstantiatingSingleton<LevelFailedMessageConfig>.Instance.DigDistanceThreshold)
		{
			label.locaKey = "LEVEL_FAILED_DIG";
		}
		else if (digDistance == 0)
		{
			label.locaKey = "LEVEL_FAILED_DIG_PROGRESS_0_ROWS";
		}
		else if (digDistance == 1)
		{
			label.locaKey = "LEVEL_FAILED_DIG_PROGRESS_1_ROW";
		}
		else
		{
			label.locaKey = "LEVEL_FAILED_DIG_PROGRESS_2_PLUS_ROWS";
			label.FormatFromLocaKey(digDistance);
		}
	}
}
