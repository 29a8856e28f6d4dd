// Stand-in for NGUI's layout components (UIPanel, UIDraggablePanel, UIGrid, UIAnchor): positions and clip areas are kept and computed, nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

// Groups the widgets below it. Its alpha multiplies theirs (UIWidget.finalAlpha).
public class UIPanel : MonoBehaviour {
    [SerializeField] float mAlpha = 1f;
    // Clip area in the panel's local space: centre x, y and size z (width), w (height).
    [SerializeField] Vector4 mClipRange = Vector4.zero;
    [SerializeField] Vector2 mClipSoftness = new Vector2(40f, 40f);

    public float alpha {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    public Vector4 clipRange { get { return mClipRange; } set { mClipRange = value; } }
    public Vector2 clipSoftness { get { return mClipSoftness; } set { mClipSoftness = value; } }

    // Sets the alpha of this panel and of every panel below it.
    public void SetAlphaRecursive(float val, bool rebuildList) {
        foreach (UIPanel p in GetComponentsInChildren<UIPanel>(true)) p.alpha = val;
    }

    // The widgets this panel draws (those whose nearest panel is this one).
    public List<UIWidget> widgets {
        get {
            List<UIWidget> list = new List<UIWidget>();
            foreach (UIWidget w in GetComponentsInChildren<UIWidget>(true)) if (w.panel == this) list.Add(w);
            return list;
        }
    }
}

// A scrollable panel: the panel's transform moves and its clip area moves the other way, so the
// content scrolls under a fixed window.
public class UIDraggablePanel : MonoBehaviour {
    public Vector3 scale = Vector3.one;
    bool mHasStart;
    Vector3 mStartPosition;
    Vector2 mStartClip;

    public UIPanel panel { get { return GetComponent<UIPanel>(); } }

    void Awake() { RememberStart(); }

    void RememberStart() {
        if (mHasStart) return;
        mHasStart = true;
        mStartPosition = transform.localPosition;
        UIPanel p = panel;
        if (p != null) mStartClip = new Vector2(p.clipRange.x, p.clipRange.y);
    }

    // Bounds of the content in the panel's local space.
    public Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

    public void MoveRelative(Vector3 relative) {
        transform.localPosition += relative;
        UIPanel p = panel;
        if (p != null) {
            Vector4 c = p.clipRange;
            p.clipRange = new Vector4(c.x - relative.x, c.y - relative.y, c.z, c.w);
        }
    }

    public void MoveAbsolute(Vector3 absolute) {
        MoveRelative(transform.InverseTransformPoint(absolute) - transform.InverseTransformPoint(Vector3.zero));
    }

    // Scrolls back to where the panel started (the top of the list).
    public void ResetPosition() {
        RememberStart();
        transform.localPosition = mStartPosition;
        UIPanel p = panel;
        if (p != null) {
            Vector4 c = p.clipRange;
            p.clipRange = new Vector4(mStartClip.x, mStartClip.y, c.z, c.w);
        }
    }

    // Moves the content back inside the clip area on the axes it scrolls along: content larger
    // than the area must cover it, smaller content sits at the area's left/top edge. Returns
    // whether anything moved (always at once: there is no spring animation here).
    public bool RestrictWithinBounds(bool instant) {
        UIPanel p = panel;
        if (p == null || p.clipRange.z <= 0f || p.clipRange.w <= 0f) return false;
        Bounds b = bounds;
        Vector4 c = p.clipRange;
        Vector2 min = new Vector2(c.x - c.z * 0.5f, c.y - c.w * 0.5f), max = new Vector2(c.x + c.z * 0.5f, c.y + c.w * 0.5f);
        float dx = scale.x != 0f ? Constrain(b.min.x, b.max.x, min.x, max.x, false) : 0f;
        float dy = scale.y != 0f ? Constrain(b.min.y, b.max.y, min.y, max.y, true) : 0f;
        if (Mathf.Abs(dx) < 0.001f && Mathf.Abs(dy) < 0.001f) return false;
        MoveRelative(new Vector3(dx, dy, 0f));
        return true;
    }

    static float Constrain(float cMin, float cMax, float aMin, float aMax, bool alignToMax) {
        if (cMax - cMin <= aMax - aMin) return alignToMax ? aMax - cMax : aMin - cMin;
        if (cMin > aMin) return aMin - cMin;
        if (cMax < aMax) return aMax - cMax;
        return 0f;
    }
}

// Lays out its active children on a grid of cellWidth x cellHeight, maxPerLine to a line.
public class UIGrid : MonoBehaviour {
    public enum Arrangement { Horizontal, Vertical }

    public Arrangement arrangement = Arrangement.Horizontal;
    public int maxPerLine = 0;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool repositionNow = false;
    public bool sorted = false;
    public bool hideInactive = true;

    void Start() { Reposition(); }

    void Update() {
        if (repositionNow) {
            repositionNow = false;
            Reposition();
        }
    }

    public void Reposition() {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++) {
            Transform t = transform.GetChild(i);
            if (t == null || (hideInactive && !t.gameObject.activeSelf)) continue;
            list.Add(t);
        }
        if (sorted) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        int x = 0, y = 0;
        foreach (Transform t in list) {
            float z = t.localPosition.z;
            t.localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(cellWidth * x, -cellHeight * y, z)
                : new Vector3(cellWidth * y, -cellHeight * x, z);
            if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
        }
    }
}

// Keeps its object at a side or corner of the screen area of the camera that draws its layer.
public class UIAnchor : MonoBehaviour {
    public enum Side { BottomLeft, Left, TopLeft, Top, TopRight, Right, BottomRight, Bottom, Center }

    public Side side = Side.Center;
    // Offset as a fraction of the screen area.
    public Vector2 relativeOffset = Vector2.zero;
    Camera mCamera;

    public Camera uiCamera { get { return mCamera; } set { mCamera = value; } }

    void Update() {
        if (mCamera == null) mCamera = NGUITools.FindCameraForLayer(gameObject.layer);
        if (mCamera == null) return;
        Rect r = mCamera.pixelRect;
        float x = side == Side.BottomLeft || side == Side.Left || side == Side.TopLeft ? r.xMin
            : (side == Side.BottomRight || side == Side.Right || side == Side.TopRight ? r.xMax : r.center.x);
        float y = side == Side.TopLeft || side == Side.Top || side == Side.TopRight ? r.yMax
            : (side == Side.BottomLeft || side == Side.Bottom || side == Side.BottomRight ? r.yMin : r.center.y);
        x += relativeOffset.x * r.width;
        y += relativeOffset.y * r.height;
        float z = mCamera.WorldToScreenPoint(transform.position).z;
        Vector3 world = mCamera.ScreenToWorldPoint(new Vector3(x, y, z));
        if (transform.position != world) transform.position = world;
    }
}
