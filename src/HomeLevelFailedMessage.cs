/// <summary>
/// Chooses the home-level fail message key from the steps left after the current path position;
/// with 8 positions and index 5, 8 minus 6 leaves 2, which is compared against the configured steps
/// threshold.
/// </summary>
public class HomeLevelFailedMessage : LevelFailedMessage
{
	private HomeLevelModeInfo _homeLevelModeInfo;

	public HomeLevelFailedMessage(HomeLevelModeInfo homeLevelModeInfo)
	{
		_homeLevelModeInfo = homeLevelModeInfo;
	}

    public void ApplyEndOfLevelProgressMessage(UILabel label)
    {
		int stepsToHome = _homeLevelModeInfo.PathPositions.Count - (_homeLevelModeInfo.PathIndex + 1);
		if (stepsToHome > SelfInstantiatingSingleton<LevelFailedMessageConfig>.Instance.HomeStepsThreshold)
		{
			label.locaKey = "LEVEL_FAILED_HOME";
		}
		else if (stepsToHome == 1)
		{
			label.locaKey = "LEVEL_FAILED_HOME_PROGRESS_1";
		}
		else
		{
			label.locaKey = "LEVEL_FAILED_HOME_PROGRESS_2_PLUS";
			label.FormatFromLocaKey(stepsToHome);
		}
    }
}
