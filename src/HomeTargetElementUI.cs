/*
 * Shows a home target's gem icon from a bitmask, keeping the old sprite when no name is returned,
 * or else a door icon.
 */
using UnityEngine;

public class HomeTargetElementUI : MonoBehaviour
{	
	public UISprite _GemSprite;
	
	public void Setup(int gemBitmask)
	{
		string gemIconSpriteName = Match3.GemUtils.GetHarvestGemIconSpriteName(gemBitmask);
		if (gemIconSpriteName != string.Empty)
		{
			_GemSprite.spriteName = gemIconSpriteName;
		}
	}
	
	public void SetupWithHomeDoor()
	{
		_GemSprite.spriteName = "door";
	}
}
