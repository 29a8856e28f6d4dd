/*
 * Writes three moshling counts (collected, total, and left until a boost) into their labels
 * through FormatFromLocaKey.
 */
using UnityEngine;

public class MoshlingCountUI : MonoBehaviour 
{
    public UILabel _counterLabel;
    public UILabel _totalLabel;
    public UILabel _countTilBoostLabel;

    public void SetTotalMoshlingCount(int total)
    {
        this._totalLabel.FormatFromLocaKey(total);
    }

    public void SetMoshlingCount(int count)
    {
        this._counterLabel.FormatFromLocaKey(count);
    }

    public void SetMoshlingsTilBoost(int count)
    {
        this._countTilBoostLabel.FormatFromLocaKey(count);
    }
}
