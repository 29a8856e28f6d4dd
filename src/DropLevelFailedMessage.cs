/*
 * Chooses the drop-level fail message key from how many target items are still undropped and how
 * far the target is from the bottom.
 */
using System.Linq;
using Match3;

public class DropLevelFailedMessage : LevelFailedMessage
{
	private DropLevelModeInfo _dropLevelModeInfo;

	public DropLevelFailedMessage(DropLevelModeInfo dropLevelModeInfo)
	{
		_dropLevelModeInfo = dropLevelModeInfo;
	}

	public void ApplyEndOfLevelProgressMessage(UILabel label)
	{
		int totalTargetItems = _dropLevelModeInfo.ItemTargets.ToList().Sum();
		int droppedItems = _dropLevelModeInfo.ItemsDropped.ToList().Sum();
		int numberOfTriesRemainingEstimate = totalTargetItems - droppedItems;
		int numberOfRowsAway = _dropLevelModeInfo.MoshlingDistanceFromBottom;
		// More than one item left, or a negative distance, gives the plain message; with 1 item
		// left and a distance of 4, the label is formatted with 4.
		if (numberOfTriesRemainingEstimate > 1 || numberOfRowsAway < 0)
		{
			label.locaKey = "LEVEL_FAILED_DROP";
		}
		else if (numberOfRowsAway == 1)
		{
			label.locaKey = "LEVEL_FAILED_DROP_PROGRESS_1";
		}
		else
		{
			label.locaKey = "LEVEL_FAILED_DROP_PROGRESS_2_PLUS";
			label.FormatFromLocaKey(numberOfRowsAway);
		}
	}
}
