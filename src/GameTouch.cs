using UnityEngine;

/// <summary>
/// One finger on the screen, as GameTouchManager hands it to its touch targets.
/// </summary>
public class GameTouch
{
	public int fingerId;
	public TouchPhase phase;
	public Vector2 screenPosition;
	public Vector2 deltaPosition;

	/// <summary>
	/// The screen position scaled to the fixed UI resolution the layouts are made for.
	/// </summary>
	public Vector3 adjustedPosition;
}
