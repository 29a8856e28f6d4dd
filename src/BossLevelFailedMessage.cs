/*
 * Chooses the boss-level fail message key from the summed remaining harvest targets, compared
 * against the shared config threshold.
 */
using System.Linq;
using Match3;

public class BossLevelFailedMessage : LevelFailedMessage
{
	private HarvestLevelModeInfo _harvestLevelModeInfo;

	public BossLevelFailedMessage(HarvestLevelModeInfo harvestLevelModeInfo)
	{
		_harvestLevelModeInfo = harvestLevelModeInfo;
	}

	public void ApplyEndOfLevelProgressMessage(UILabel label)
	{
		int TargetsRemaining = _harvestLevelModeInfo.HarvestTargets.Values.Sum();
		if (TargetsRemaining > SelfInstantiatingSingleton<LevelFailedMessageConfig>.Instance.BossGemsThreshold)
		{
			label.locaKey = "LEVEL_FAILED_BOSS";
		}
		else if (TargetsRemaining == 1)
		{
			label.locaKey = "LEVEL_FAILED_BOSS_PROGRESS_1";
		}
		else
		{
			// Any total from 0 up to the threshold except 1 arrives here; with threshold 9 and 4
			// targets left, the label is formatted with 4.
			label.locaKey = "LEVEL_FAILED_BOSS_PROGRESS_2_PLUS";
			label.FormatFromLocaKey(TargetsRemaining);
		}
	}
}
