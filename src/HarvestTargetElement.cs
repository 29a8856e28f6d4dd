/*
 * Shows one harvest target: a gem icon chosen from the bitmask and a localized remaining count
 * that SetValue updates.
 */
using Match3;
using UnityEngine;

public class HarvestTargetElement : MonoBehaviour
{
	public UILabel _TargetValue;

	public UISprite _GemSprite;

	private int _currentValue;

    public int Bitmask { get; private set; }

	public void Setup(int bitmask, int targetValue)
	{
		Bitmask = bitmask;
		string harvestGemIconSpriteName = GemUtils.GetHarvestGemIconSpriteName(Bitmask);
		_currentValue = targetValue;
		UpdateValue();
		// With no icon name returned, the sprite keeps what it already showed.
		if (harvestGemIconSpriteName != string.Empty)
		{
			_GemSprite.spriteName = harvestGemIconSpriteName;
		}
	}

	private void UpdateValue()
	{
		_TargetValue.FormatFromLocaKey(_currentValue);
	}

	public void SetValue(int value)
	{
		_currentValue = value;
		UpdateValue();
	}
}
