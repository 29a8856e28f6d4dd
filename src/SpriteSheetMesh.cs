using UnityEngine;

/// <summary>
/// A quad drawn with a material: either the whole texture of the material (an animated sheet
/// drives its own offsets), or one sprite of an atlas, scaled. Tint colours it.
/// </summary>
public class SpriteSheetMesh : MonoBehaviour
{
	private MeshFilter _meshFilter;
	private MeshRenderer _meshRenderer;
	private Color _tint = Color.white;

	public Color Tint
	{
		get { return _tint; }
		set
		{
			_tint = value;
			if (_meshRenderer != null && _meshRenderer.sharedMaterial != null)
			{
				_meshRenderer.material.color = value;
			}
		}
	}

	public void Setup(Material material)
	{
		Build(material, Vector2.one, new Rect(0f, 0f, 1f, 1f));
	}

	public void Setup(Material material, UIAtlas atlas, string spriteName, Vector2 scale)
	{
		Build(material != null ? material : AtlasMaterial(atlas), scale, MeshUtils.SpriteUVs(atlas, spriteName));
	}

	public void Setup(UIAtlas atlas, string spriteName, Material material)
	{
		Setup(material, atlas, spriteName, Vector2.one);
	}

	private static Material AtlasMaterial(UIAtlas atlas)
	{
		return atlas != null ? atlas.spriteMaterial : null;
	}

	private void Build(Material material, Vector2 size, Rect uv)
	{
		_meshFilter = GetComponent<MeshFilter>() ?? gameObject.AddComponent<MeshFilter>();
		_meshRenderer = GetComponent<MeshRenderer>() ?? gameObject.AddComponent<MeshRenderer>();
		_meshFilter.mesh = MeshUtils.CreateQuad(size, uv);
		_meshRenderer.sharedMaterial = material;
		if (_tint != Color.white && material != null)
		{
			_meshRenderer.material.color = _tint;
		}
	}
}
