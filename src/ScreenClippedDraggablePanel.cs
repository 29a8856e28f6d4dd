using UnityEngine;

/// <summary>
/// Sits beside a UIDraggablePanel and shrinks the panel's clip area to the part of the screen that
/// is visible below the top bar, so list entries are not drawn (or touched) under the bar or off
/// screen.
/// </summary>
public class ScreenClippedDraggablePanel : MonoBehaviour
{
    /// <summary>
    /// topBarHeight is in the panel's local units (NGUI's virtual pixels), measured down from the
    /// top of the camera's view.
    /// </summary>
    public void AdjustDragpanelForCamera(Camera cam, float topBarHeight)
    {
        UIPanel panel = GetComponent<UIPanel>();
        // A panel that does not clip has nothing to adjust.
        if (panel == null || cam == null || panel.clipRange.w <= 0f)
        {
            return;
        }

        // The clip area lives in the panel's local space, so the screen edges are brought there.
        float z = cam.WorldToViewportPoint(transform.position).z;
        float screenTop = transform.InverseTransformPoint(cam.ViewportToWorldPoint(new Vector3(0.5f, 1f, z))).y;
        float screenBottom = transform.InverseTransformPoint(cam.ViewportToWorldPoint(new Vector3(0.5f, 0f, z))).y;
        float visibleTop = screenTop - topBarHeight;

        Vector4 clip = panel.clipRange;
        float clipTop = clip.y + clip.w * 0.5f;
        float clipBottom = clip.y - clip.w * 0.5f;
        float top = Mathf.Min(clipTop, visibleTop);
        float bottom = Mathf.Max(clipBottom, screenBottom);
        if (top <= bottom)
        {
            return;
        }
        panel.clipRange = new Vector4(clip.x, (top + bottom) * 0.5f, clip.z, top - bottom);

        UIDraggablePanel draggable = GetComponent<UIDraggablePanel>();
        if (draggable != null)
        {
            draggable.RestrictWithinBounds(true);
        }
    }
}
