using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A unit quad that shows one sprite of the board atlas. The material is the shared one passed to
/// Setup; the clipping mask and the desaturation are set on this plane's own copy of it. A sprite
/// animation steps through a list of sprite names at a frame rate, looping.
/// </summary>
public class SpriteSheetPlane : MonoBehaviour
{
	private UIAtlas _atlas;
	private MeshFilter _meshFilter;
	private MeshRenderer _meshRenderer;
	private Coroutine _animation;

	public string CurrentSpriteName { get; private set; }

	public void Setup(UIAtlas atlas, RenderTexture clippingMask, Material material)
	{
		_atlas = atlas;
		EnsureMesh();
		_meshRenderer.sharedMaterial = material;
		if (clippingMask != null)
		{
			SetClippingMask(clippingMask);
		}
	}

	public void SetSprite(string spriteName)
	{
		StopSpriteAnimation();
		ShowSprite(spriteName);
	}

	public void PlaySpriteAnimation(List<string> spriteNames, int framesPerSecond)
	{
		StopSpriteAnimation();
		if (spriteNames == null || spriteNames.Count == 0)
		{
			return;
		}
		_animation = StartCoroutine(Animate(new List<string>(spriteNames), framesPerSecond > 0 ? framesPerSecond : 1));
	}

	public void SetClippingMask(RenderTexture clippingMask)
	{
		EnsureMesh();
		_meshRenderer.material.SetTexture("_ClipMask", clippingMask);
	}

	public void SetDesaturationAmount(float amount)
	{
		EnsureMesh();
		_meshRenderer.material.SetFloat("_Desaturation", Mathf.Clamp01(amount));
	}

	public void EnableRenderer()
	{
		EnsureMesh();
		_meshRenderer.enabled = true;
	}

	public void DisableRenderer()
	{
		EnsureMesh();
		_meshRenderer.enabled = false;
	}

	private IEnumerator Animate(List<string> spriteNames, int framesPerSecond)
	{
		int frame = 0;
		while (true)
		{
			ShowSprite(spriteNames[frame]);
			frame = (frame + 1) % spriteNames.Count;
			yield return new WaitForSeconds(1f / framesPerSecond);
		}
	}

	private void StopSpriteAnimation()
	{
		if (_animation != null)
		{
			StopCoroutine(_animation);
			_animation = null;
		}
	}

	private void ShowSprite(string spriteName)
	{
		EnsureMesh();
		CurrentSpriteName = spriteName;
		_meshFilter.mesh.uv = MeshUtils.QuadUVs(MeshUtils.SpriteUVs(_atlas, spriteName));
	}

	private void EnsureMesh()
	{
		if (_meshFilter == null)
		{
			_meshFilter = GetComponent<MeshFilter>() ?? gameObject.AddComponent<MeshFilter>();
			_meshFilter.mesh = MeshUtils.CreateQuad(Vector2.one, new Rect(0f, 0f, 1f, 1f));
		}
		if (_meshRenderer == null)
		{
			_meshRenderer = GetComponent<MeshRenderer>() ?? gameObject.AddComponent<MeshRenderer>();
		}
	}
}
