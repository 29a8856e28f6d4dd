using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Small meshes built in code: a centred quad for sprites and a screen cover with a rectangular
/// hole for tutorial backgrounds.
/// </summary>
public static class MeshUtils
{
	/// <summary>
	/// How the edge of a hole is drawn: a soft gradient band, or a hard line.
	/// </summary>
	public enum HoleEdgeType
	{
		GRADIENT,
		LINE
	}

	private const float GRADIENT_WIDTH = 20f;

	/// <summary>
	/// A quad of the given size centred on the origin, facing -z, showing the uv rectangle.
	/// </summary>
	public static Mesh CreateQuad(Vector2 size, Rect uv)
	{
		Mesh mesh = new Mesh();
		float hx = size.x * 0.5f, hy = size.y * 0.5f;
		mesh.vertices = new[] { new Vector3(-hx, -hy, 0f), new Vector3(-hx, hy, 0f), new Vector3(hx, hy, 0f), new Vector3(hx, -hy, 0f) };
		mesh.uv = QuadUVs(uv);
		mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
		mesh.RecalculateBounds();
		return mesh;
	}

	public static Vector2[] QuadUVs(Rect uv)
	{
		return new[] { new Vector2(uv.xMin, uv.yMin), new Vector2(uv.xMin, uv.yMax), new Vector2(uv.xMax, uv.yMax), new Vector2(uv.xMax, uv.yMin) };
	}

	/// <summary>
	/// The uv rectangle of an atlas sprite (NGUI rectangles are in pixels from the top left).
	/// </summary>
	public static Rect SpriteUVs(UIAtlas atlas, string spriteName)
	{
		UIAtlas.Sprite sprite = atlas != null ? atlas.GetSprite(spriteName) : null;
		if (sprite == null)
		{
			return new Rect(0f, 0f, 1f, 1f);
		}
		Texture texture = atlas.texture;
		float w = texture.width > 0 ? texture.width : 1f, h = texture.height > 0 ? texture.height : 1f;
		Rect outer = sprite.outer;
		return new Rect(outer.x / w, 1f - (outer.y + outer.height) / h, outer.width / w, outer.height / h);
	}

	/// <summary>
	/// Covers the area with quads around the hole (the whole area when there is no hole). With a
	/// gradient edge a band of GRADIENT_WIDTH around the hole fades from clear to the cover colour.
	/// </summary>
	public static Mesh CreateRectWithHole(Rect area, Rect? hole, HoleEdgeType edgeType, Color color)
	{
		List<Vector3> vertices = new List<Vector3>();
		List<Color> colors = new List<Color>();
		List<int> triangles = new List<int>();
		Color clear = new Color(color.r, color.g, color.b, 0f);

		if (!hole.HasValue)
		{
			AddQuad(vertices, colors, triangles, area, color, color);
		}
		else
		{
			Rect inner = hole.Value;
			float edge = edgeType == HoleEdgeType.GRADIENT ? GRADIENT_WIDTH : 0f;
			Rect outer = new Rect(inner.xMin - edge, inner.yMin - edge, inner.width + 2f * edge, inner.height + 2f * edge);
			// Solid cover around the outer rectangle.
			AddQuad(vertices, colors, triangles, Rect.MinMaxRect(area.xMin, outer.yMax, area.xMax, area.yMax), color, color);
			AddQuad(vertices, colors, triangles, Rect.MinMaxRect(area.xMin, area.yMin, area.xMax, outer.yMin), color, color);
			AddQuad(vertices, colors, triangles, Rect.MinMaxRect(area.xMin, outer.yMin, outer.xMin, outer.yMax), color, color);
			AddQuad(vertices, colors, triangles, Rect.MinMaxRect(outer.xMax, outer.yMin, area.xMax, outer.yMax), color, color);
			if (edge > 0f)
			{
				// The band between the hole and the outer rectangle fades in from the hole.
				AddQuad(vertices, colors, triangles, Rect.MinMaxRect(outer.xMin, inner.yMax, outer.xMax, outer.yMax), clear, color);
				AddQuad(vertices, colors, triangles, Rect.MinMaxRect(outer.xMin, outer.yMin, outer.xMax, inner.yMin), color, clear);
				AddQuad(vertices, colors, triangles, Rect.MinMaxRect(outer.xMin, inner.yMin, inner.xMin, inner.yMax), color, color, clear);
				AddQuad(vertices, colors, triangles, Rect.MinMaxRect(inner.xMax, inner.yMin, outer.xMax, inner.yMax), clear, clear, color);
			}
		}

		Mesh mesh = new Mesh();
		mesh.vertices = vertices.ToArray();
		mesh.colors = colors.ToArray();
		mesh.triangles = triangles.ToArray();
		mesh.RecalculateBounds();
		return mesh;
	}

	// Bottom and top colours, or for a left/right band the left and right colours (third argument).
	private static void AddQuad(List<Vector3> vertices, List<Color> colors, List<int> triangles, Rect r, Color bottomOrLeft, Color top, Color? right = null)
	{
		if (r.width <= 0f || r.height <= 0f)
		{
			return;
		}
		int start = vertices.Count;
		vertices.Add(new Vector3(r.xMin, r.yMin, 0f));
		vertices.Add(new Vector3(r.xMin, r.yMax, 0f));
		vertices.Add(new Vector3(r.xMax, r.yMax, 0f));
		vertices.Add(new Vector3(r.xMax, r.yMin, 0f));
		if (right.HasValue)
		{
			colors.Add(bottomOrLeft); colors.Add(bottomOrLeft); colors.Add(right.Value); colors.Add(right.Value);
		}
		else
		{
			colors.Add(bottomOrLeft); colors.Add(top); colors.Add(top); colors.Add(bottomOrLeft);
		}
		triangles.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });
	}
}
