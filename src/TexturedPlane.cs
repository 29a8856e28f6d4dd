using UnityEngine;

/// <summary>
/// A plane showing a texture (boost characters); Tint colours and fades it through its renderer's
/// material.
/// </summary>
public class TexturedPlane : MonoBehaviour
{
	private Color _tint = Color.white;

	public Color Tint
	{
		get { return _tint; }
		set
		{
			_tint = value;
			Renderer planeRenderer = GetComponent<Renderer>();
			if (planeRenderer != null)
			{
				planeRenderer.material.color = value;
			}
		}
	}
}
