using UnityEngine;

public static class TransformExtensions
{
    /// <summary>
    /// Re-parents keeping the local position, rotation and scale (not the world ones), so a prefab
    /// placed under a UI panel keeps the layout it was authored with.
    /// </summary>
    public static void SetParentMaintainingTransform(this Transform transform, Transform parent)
    {
        Vector3 localPosition = transform.localPosition;
        Quaternion localRotation = transform.localRotation;
        Vector3 localScale = transform.localScale;
        transform.parent = parent;
        transform.localPosition = localPosition;
        transform.localRotation = localRotation;
        transform.localScale = localScale;
    }

    /// <summary>
    /// The object names from the root down, e.g. "MapUI/TopBar/InviteButton".
    /// </summary>
    public static string GetHierachyPath(this Transform transform)
    {
        string path = transform.name;
        for (Transform parent = transform.parent; parent != null; parent = parent.parent)
        {
            path = parent.name + "/" + path;
        }
        return path;
    }
}
