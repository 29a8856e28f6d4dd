using UnityEngine;

/// <summary>
/// The darkened background behind a tutorial stage, with an optional rectangular hole (in the
/// tutorial window's space) that leaves the highlighted board cells or button uncovered. alpha
/// fades the whole background.
/// </summary>
public class TutorialBG : MonoBehaviour
{
	private const float COVER_HALF_SIZE = 4096f;
	private static readonly Color COVER_COLOR = new Color(0f, 0f, 0f, 0.6f);

	private MeshFilter _meshFilter;
	private MeshRenderer _meshRenderer;
	private float _alpha = 1f;

	public Rect? Hole { get; private set; }

	public float alpha
	{
		get { return _alpha; }
		set
		{
			_alpha = Mathf.Clamp01(value);
			if (_meshRenderer != null)
			{
				_meshRenderer.material.color = new Color(1f, 1f, 1f, _alpha);
			}
		}
	}

	public void Setup(Rect? hole, MeshUtils.HoleEdgeType edgeType)
	{
		Hole = hole;
		if (_meshFilter == null)
		{
			_meshFilter = GetComponent<MeshFilter>() ?? gameObject.AddComponent<MeshFilter>();
			_meshRenderer = GetComponent<MeshRenderer>() ?? gameObject.AddComponent<MeshRenderer>();
		}
		Rect area = new Rect(-COVER_HALF_SIZE, -COVER_HALF_SIZE, 2f * COVER_HALF_SIZE, 2f * COVER_HALF_SIZE);
		_meshFilter.mesh = MeshUtils.CreateRectWithHole(area, hole, edgeType, COVER_COLOR);
		alpha = _alpha;
	}
}
