using UnityEngine;

/// <summary>
/// A boost's icon with the number of that boost in a sale bundle.
/// </summary>
public class BoostIcon : MonoBehaviour
{
	public UISprite _Icon;
	public UILabel _CountLabel;

	public void Setup(string spriteName, int quantity)
	{
		if (_Icon != null)
		{
			_Icon.spriteName = spriteName;
		}
		if (_CountLabel != null)
		{
			_CountLabel.text = "x" + quantity;
		}
	}
}
