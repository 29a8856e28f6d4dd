/*
 * Keeps one alpha value and applies it to every UISprite and UITexture found under this object at
 * Awake. Setting Alpha reapplies it and keeps each colour's RGB. SetColor replaces the RGB and
 * keeps the stored alpha.
 */
using UnityEngine;



public class FadeableSprite : MonoBehaviour
{
	[SerializeField] private float _alpha;
	private UISprite[] _sprites;
	private UITexture[] _textures;

	
	public float	Alpha	
	{ 
		get { return _alpha; }
		set { _alpha = value; SetAlpha(); }
	}
	
	/// <summary>
	/// Needs Awake to have run, because the arrays are only filled there.
	/// </summary>
	public void SetColor(Color color)
	{
		for (int i = 0; i < _sprites.Length; i++)
		{
			UISprite sprite = _sprites[i];
			sprite.color = new Color(color.r,color.g,color.b,_alpha);
		}
		
		for (int i = 0; i < _textures.Length; i++)
		{
			UITexture texture = _textures[i];
			texture.color = new Color(color.r,color.g,color.b,_alpha);
		}
	}

	private void Awake()
	{
		// Children are gathered once, so sprites added later are not faded by Alpha or SetColor.
		_sprites = GetComponentsInChildren<UISprite>();
		_textures = GetComponentsInChildren<UITexture>();

		SetAlpha();
	}
	
	private void SetAlpha()
	{
		for (int i = 0; i < _sprites.Length; i++)
		{
			UISprite sprite = _sprites[i];
			sprite.color = new Color(sprite.color.r,sprite.color.g,sprite.color.b,_alpha);
		}

		for (int i = 0; i < _textures.Length; i++)
		{
			UITexture sprite = _textures[i];

			sprite.color = new Color(sprite.color.r,sprite.color.g,sprite.color.b,_alpha);
		}
	}
}
