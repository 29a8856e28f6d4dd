// Stand-in for NGUI's helper classes NGUIMath and NGUITools.
using System;
using UnityEngine;

public static class NGUIMath {
    // World-space bounds of every active widget at or below trans (a zero-size box at trans
    // when there is none).
    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans) {
        UIWidget[] widgets = trans.GetComponentsInChildren<UIWidget>();
        if (widgets.Length == 0) return new Bounds(trans.position, Vector3.zero);
        bool first = true;
        Bounds b = new Bounds();
        foreach (UIWidget w in widgets) {
            foreach (Vector3 v in w.worldCorners) {
                if (first) { b = new Bounds(v, Vector3.zero); first = false; }
                else b.Encapsulate(v);
            }
        }
        return b;
    }

    // Bounds of the active widgets at or below child, in root's local space.
    public static Bounds CalculateRelativeWidgetBounds(Transform root, Transform child) {
        UIWidget[] widgets = child.GetComponentsInChildren<UIWidget>();
        if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
        bool first = true;
        Bounds b = new Bounds();
        foreach (UIWidget w in widgets) {
            foreach (Vector3 v in w.worldCorners) {
                Vector3 p = root.InverseTransformPoint(v);
                if (first) { b = new Bounds(p, Vector3.zero); first = false; }
                else b.Encapsulate(p);
            }
        }
        return b;
    }

    // A rectangle in 0..1 texture coordinates (origin bottom-left) to pixels (origin top-left).
    public static Rect ConvertToPixels(Rect rect, int width, int height, bool round) {
        float xMin = rect.xMin * width, xMax = rect.xMax * width;
        float yMin = (1f - rect.yMax) * height, yMax = (1f - rect.yMin) * height;
        if (round) {
            xMin = Mathf.Round(xMin); xMax = Mathf.Round(xMax);
            yMin = Mathf.Round(yMin); yMax = Mathf.Round(yMax);
        }
        return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
    }

    // A rectangle in pixels (origin top-left) to 0..1 texture coordinates (origin bottom-left).
    public static Rect ConvertToTexCoords(Rect rect, int width, int height) {
        if (width == 0f || height == 0f) return rect;
        return new Rect(rect.xMin / width, 1f - rect.yMax / height, rect.width / width, rect.height / height);
    }
}

public static class NGUITools {
    // A copy of prefab placed under parent at its origin, on the parent's layer.
    public static GameObject AddChild(GameObject parent, GameObject prefab) {
        GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
        if (go != null && parent != null) Attach(parent, go);
        return go;
    }

    // A new empty object under parent.
    public static GameObject AddChild(GameObject parent) {
        GameObject go = new GameObject();
        if (parent != null) Attach(parent, go);
        return go;
    }

    static void Attach(GameObject parent, GameObject go) {
        Transform t = go.transform;
        t.parent = parent.transform;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        go.layer = parent.layer;
    }

    public static void SetActive(GameObject go, bool state) {
        if (go != null) go.SetActive(state);
    }

    public static T FindInParents<T>(GameObject go) where T : Component {
        if (go == null) return null;
        for (Transform t = go.transform; t != null; t = t.parent) {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }

    // The enabled camera that draws the given layer (null when none does).
    public static Camera FindCameraForLayer(int layer) {
        int mask = 1 << layer;
        foreach (Camera cam in Camera.allCameras) {
            if (cam != null && cam.enabled && (cam.cullingMask & mask) != 0) return cam;
        }
        return null;
    }
}
