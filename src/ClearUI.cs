/*
 * Shows how many clearable tiles remain out of the count captured when the level started.
 */
using Match3;
using UnityEngine;

public class ClearUI : MonoBehaviour 
{
    public UILabel _CountLabel;

    private int[] _targets;
    private int _initialJelly;

    public void Setup(ClearLevelModeInfo clearLevelModeInfo)
    {
        // The starting count is captured only here, so later updates format the label as remaining
        // against initial, for example 12 and 40.
        _initialJelly = clearLevelModeInfo.ClearableTilesRemaining;
        ClearLevelModeChanged(clearLevelModeInfo);
    }

    public void ClearLevelModeChanged(ClearLevelModeInfo clearLevelModeInfo)
    {
        _CountLabel.FormatFromLocaKey(clearLevelModeInfo.ClearableTilesRemaining, _initialJelly);
    }
}
