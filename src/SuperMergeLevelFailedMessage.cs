/*
 * Chooses the merge-level fail message key; a level the player has already completed gets its own
 * key regardless of merges left, otherwise the remaining merge count is compared against the
 * configured threshold.
 */
using Match3;

public class SuperMergeLevelFailedMessage : LevelFailedMessage
{
	private SuperMergeLevelModeInfo _superMergeLevelModeInfo;

	public SuperMergeLevelFailedMessage(SuperMergeLevelModeInfo superMergeLevelModeInfo)
	{
		_superMergeLevelModeInfo = superMergeLevelModeInfo;
	}

    public void ApplyEndOfLevelProgressMessage(UILabel label)
    {
		int numberOfMergesRemaining = _superMergeLevelModeInfo.MergesRemaining;
		// Completion is looked up by the running level's unique name from the match controller,
		// not from the mode info.
		string currrentLevelName = SingletonBehaviour<Match3Controller>.Instance.LevelDescription.UniqueLevelName;
		bool levelCompleted = SingletonBehaviour<PlayerData>.Instance.LevelCompleted(currrentLevelName);
		if (levelCompleted)
		{
			label.locaKey = "LEVEL_FAILED_MERGE_COMPLETED";
		}
		else if (numberOfMergesRemaining > SelfInstantiatingSingleton<LevelFailedMessageConfig>.Instance.MergeMatchThreshold)
		{
			label.locaKey = "LEVEL_FAILED_MERGE";
		}
		else if (numberOfMergesRemaining == 1)
		{
			label.locaKey = "LEVEL_FAILED_MERGE_PROGRESS_1";
		}
		else
		{
			label.locaKey = "LEVEL_FAILED_MERGE_PROGRESS_2_PLUS";
			label.FormatFromLocaKey(numberOfMergesRemaining);
		}
    }
}
