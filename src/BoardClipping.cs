/*
 * Keeps one render texture sized to the screen, recreating it when the screen size no longer
 * matches and re-creating its GPU resource when it is lost. Each new texture takes the next value
 * of a static counter, shared by all instances, as its name suffix and ClippingMaskId.
 */
using UnityEngine;

public class BoardClipping : System.IDisposable
{
	/// <summary>
	/// Shared across instances, so ids keep rising for the life of the process.
	/// </summary>
	private static int _clippingMaskId = 0;

	private RenderTexture _clippingMask;
	public RenderTexture ClippingMask
	{
		get { return _clippingMask; }
		set { _clippingMask = value; }
	}

	public int ClippingMaskId { get; set; }

	public BoardClipping()
	{
		Update();
	}

	public void Update()
	{
		// Divisor for the mask size; at 1 a 1920x1080 screen gives a 1920x1080 mask, while 2 would
		// give 960x540.
		int downscale = 1;

		if (ClippingMask == null ||
			Screen.width / downscale != ClippingMask.width ||
			Screen.height / downscale != ClippingMask.height)
		{
			if (ClippingMask != null)
			{
				// Releases the old texture before the field is overwritten.
				Object.Destroy(ClippingMask);
			}

			ClippingMask = new RenderTexture(Screen.width / downscale, Screen.height / downscale, 32);
			ClippingMask.name = "BoardClippingMask" + _clippingMaskId;
			ClippingMask.Create();

			Debug.LogWarning("Created clipping render task");

			// Takes the id before the increment, so the first mask is 0 and the next is 1.
			ClippingMaskId = _clippingMaskId;
			++_clippingMaskId;
		}
		else if (!ClippingMask.IsCreated())
		{
			// Same size, but the GPU-side texture was lost, so only it is rebuilt.
			ClippingMask.Create();
		}
	}

	public void DebugDraw()
	{
		if (ClippingMask != null)
		{
			GUI.DrawTexture(new Rect(0, 0, Screen.width * 0.5f, Screen.height * 0.5f), ClippingMask);
		}
	}

	#region IDisposable
	public void Dispose()
	{
		if (ClippingMask != null)
		{
			Object.Destroy(ClippingMask);
		}
	}
	#endregion
}
