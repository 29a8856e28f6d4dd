// Stand-in for NGUI's widgets (UIWidget, UILabel, UISprite, UITexture): they hold their state, nothing is drawn.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

// Base of every drawable NGUI element. As in NGUI 2.x the widget's size is carried by its
// transform's scale; relativeSize is the shape in local units (1x1 for sprites and textures).
public class UIWidget : MonoBehaviour {
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mDepth;
    [SerializeField] protected Material mMat;

    public Color color {
        get { return mColor; }
        set { if (mColor != value) { mColor = value; MarkAsChanged(); } }
    }

    public float alpha {
        get { return mColor.a; }
        set { Color c = mColor; c.a = value; color = c; }
    }

    public Pivot pivot {
        get { return mPivot; }
        set { if (mPivot != value) { mPivot = value; MarkAsChanged(); } }
    }

    public int depth {
        get { return mDepth; }
        set { if (mDepth != value) { mDepth = value; MarkAsChanged(); } }
    }

    public virtual Material material { get { return mMat; } set { mMat = value; MarkAsChanged(); } }

    public virtual Texture mainTexture {
        get { return material != null ? material.mainTexture : null; }
        set { }
    }

    public Transform cachedTransform { get { return transform; } }
    public GameObject cachedGameObject { get { return gameObject; } }

    // The nearest panel at or above this widget.
    public UIPanel panel { get { return NGUITools.FindInParents<UIPanel>(gameObject); } }

    // Alpha after the panel's alpha is applied (what NGUI would draw with).
    public float finalAlpha {
        get { UIPanel p = panel; return p != null ? mColor.a * p.alpha : mColor.a; }
    }

    // Whether the widget would be drawn: enabled, active and not fully transparent.
    public bool isVisible { get { return enabled && gameObject.activeInHierarchy && finalAlpha > 0.001f; } }

    public bool hasChanged { get; set; }

    public void MarkAsChanged() { hasChanged = true; }

    // Size in local units before the transform's scale.
    public virtual Vector2 relativeSize { get { return Vector2.one; } }

    // Where the pivot lies inside the widget, as a fraction from the bottom-left corner.
    public Vector2 pivotFraction {
        get {
            int i = (int)mPivot;
            float x = i % 3 == 0 ? 0f : (i % 3 == 1 ? 0.5f : 1f);
            float y = i < 3 ? 1f : (i < 6 ? 0.5f : 0f);
            return new Vector2(x, y);
        }
    }

    // The four corners in the widget's local space (bottom-left, top-left, top-right, bottom-right).
    public Vector3[] localCorners {
        get {
            Vector2 size = relativeSize, p = pivotFraction;
            float x0 = -p.x * size.x, x1 = x0 + size.x, y0 = -p.y * size.y, y1 = y0 + size.y;
            return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
        }
    }

    public Vector3[] worldCorners {
        get {
            Vector3[] c = localCorners;
            for (int i = 0; i < c.Length; i++) c[i] = transform.TransformPoint(c[i]);
            return c;
        }
    }

    public virtual void MakePixelPerfect() {
        Vector3 s = transform.localScale;
        transform.localScale = new Vector3(Mathf.Round(s.x), Mathf.Round(s.y), 1f);
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z));
    }
}

// A text label. The game's copy of NGUI added a localisation key (locaKey), two gradient colours
// and font style sheets; those are kept here as the callers use them.
public class UILabel : UIWidget {
    [SerializeField] string mText = "";
    [SerializeField] string mLocaKey = "";
    [SerializeField] Color mEffectColor = Color.black;
    [SerializeField] Color mCustomColor1 = Color.white;
    [SerializeField] Color mCustomColor2 = Color.white;
    [SerializeField] int mLineWidth;
    [SerializeField] bool mEncoding = true;
    [SerializeField] UIFont.SymbolStyle mSymbols = UIFont.SymbolStyle.Uncolored;
    // Name of the style sheet entry this label follows (see StyleChanged).
    [SerializeField] string mStyleName = "";
    UIFont mFont;
    bool mShowsArguments;

    public string text {
        get { return mText; }
        set { value = value ?? ""; if (mText != value) { mText = value; MarkAsChanged(); } }
    }

    // Setting the key shows the string localised for it.
    public string locaKey {
        get { return mLocaKey; }
        set { mLocaKey = value ?? ""; text = Localise(mLocaKey); }
    }

    // Shows string.Format(localised text of locaKey, args). When no key was set, the label's
    // current (design-time) text is taken as the key.
    public void FormatFromLocaKey(params object[] args) {
        // A blank placeholder label (no key, no design-time text) shows the arguments themselves.
        if (string.IsNullOrEmpty(mLocaKey) && !mShowsArguments) {
            if (mText == "") mShowsArguments = true; else mLocaKey = mText;
        }
        string format = mLocaKey == "" ? string.Join(" ", Enumerable.Range(0, args == null ? 0 : args.Length).Select(i => "{" + i + "}")) : Localise(mLocaKey);
        try {
            text = string.Format(format, args ?? new object[0]);
        } catch (FormatException) {
            Debug.LogError("UILabel '" + name + "': cannot format \"" + format + "\" with " + (args == null ? 0 : args.Length) + " argument(s)");
            text = format;
        }
    }

    // The game's localisation lives in the game assembly, which this stand-in cannot reference:
    // the static LocalisationController.Get(string) is found by reflection among the loaded
    // assemblies. A missing controller, a failing lookup or a missing string gives the key itself.
    static MethodInfo _lookup;

    static string Localise(string key) {
        if (string.IsNullOrEmpty(key)) return "";
        if (_lookup == null) {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
                Type t = a.GetType("LocalisationController", false);
                MethodInfo m = t != null ? t.GetMethod("Get", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(string) }, null) : null;
                if (m != null && m.ReturnType == typeof(string)) { _lookup = m; break; }
            }
            if (_lookup == null) return key;
        }
        string s = null;
        try { s = (string)_lookup.Invoke(null, new object[] { key }); } catch (TargetInvocationException) { }
        return s ?? key;
    }

    public UIFont font {
        get { if (mFont == null) mFont = gameObject.AddComponent<UIFont>(); return mFont; }
        set { mFont = value; MarkAsChanged(); }
    }

    public Color effectColor { get { return mEffectColor; } set { mEffectColor = value; MarkAsChanged(); } }
    public Color customColor1 { get { return mCustomColor1; } set { mCustomColor1 = value; MarkAsChanged(); } }
    public Color customColor2 { get { return mCustomColor2; } set { mCustomColor2 = value; MarkAsChanged(); } }
    public int lineWidth { get { return mLineWidth; } set { mLineWidth = value; MarkAsChanged(); } }
    public bool supportEncoding { get { return mEncoding; } set { mEncoding = value; MarkAsChanged(); } }
    public UIFont.SymbolStyle symbolStyle { get { return mSymbols; } set { mSymbols = value; MarkAsChanged(); } }
    public string styleName { get { return mStyleName; } set { mStyleName = value ?? ""; } }

    // Called with a style sheet entry (the game's UIFontStyleSheet.UIFontStyle, read by its field
    // names _Name, _Font, _Size, _ConvertToUpperCase since the game type is not visible here): a
    // label following that style takes its font, size and case.
    public void StyleChanged(object style) {
        if (style == null || string.IsNullOrEmpty(mStyleName)) return;
        if ((Field(style, "_Name") as string) != mStyleName) return;
        UIFont f = Field(style, "_Font") as UIFont;
        if (f != null) font = f;
        object size = Field(style, "_Size");
        if (size is float && (float)size > 0f) transform.localScale = new Vector3((float)size, (float)size, 1f);
        object upper = Field(style, "_ConvertToUpperCase");
        if (upper is bool && (bool)upper) text = mText.ToUpperInvariant();
    }

    static object Field(object o, string name) {
        FieldInfo f = o.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        return f != null ? f.GetValue(o) : null;
    }

    public override Material material { get { return mMat != null ? mMat : (mFont != null ? mFont.material : null); } set { base.material = value; } }

    public override Vector2 relativeSize {
        get {
            Vector2 v = font.CalculatePrintedSize(mText, mEncoding, mSymbols);
            return new Vector2(Mathf.Max(v.x, 0.001f), Mathf.Max(v.y, 1f));
        }
    }

    public override void MakePixelPerfect() {
        float s = font.size;
        transform.localScale = new Vector3(s, s, 1f);
        base.MakePixelPerfect();
    }

    public override string ToString() { return name + " \"" + mText + "\""; }
}

// A sprite out of an atlas, by name.
public class UISprite : UIWidget {
    [SerializeField] string mSpriteName = "";
    [SerializeField] float mFillAmount = 1f;
    UIAtlas mAtlas;

    public string spriteName {
        get { return mSpriteName; }
        set { value = value ?? ""; if (mSpriteName != value) { mSpriteName = value; MarkAsChanged(); } }
    }

    public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; MarkAsChanged(); } }

    public float fillAmount {
        get { return mFillAmount; }
        set { float v = Mathf.Clamp01(value); if (mFillAmount != v) { mFillAmount = v; MarkAsChanged(); } }
    }

    // The atlas entry of spriteName (null without an atlas or a name).
    public UIAtlas.Sprite sprite { get { return mAtlas != null && mSpriteName.Length > 0 ? mAtlas.GetSprite(mSpriteName) : null; } }

    public override Material material { get { return mAtlas != null ? mAtlas.spriteMaterial : mMat; } set { base.material = value; } }
    public override Texture mainTexture { get { return mAtlas != null ? mAtlas.texture : base.mainTexture; } set { } }

    // The sprite's outer rectangle in 0..1 texture coordinates.
    public Rect outerUV {
        get {
            UIAtlas.Sprite s = sprite;
            Texture tex = mainTexture;
            if (s == null || tex == null) return new Rect(0f, 0f, 0f, 0f);
            return NGUIMath.ConvertToTexCoords(s.outer, tex.width, tex.height);
        }
    }

    public override void MakePixelPerfect() {
        UIAtlas.Sprite s = sprite;
        if (s != null) {
            float px = mAtlas.pixelSize;
            transform.localScale = new Vector3(Mathf.Round(s.outer.width * px), Mathf.Round(s.outer.height * px), 1f);
        }
        base.MakePixelPerfect();
    }
}

// A widget showing a whole texture (or the uvRect part of it).
public class UITexture : UIWidget {
    [SerializeField] Texture mTexture;
    [SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);

    public override Texture mainTexture {
        get { return mTexture != null ? mTexture : (mMat != null ? mMat.mainTexture : null); }
        set { if (mTexture != value) { mTexture = value; MarkAsChanged(); } }
    }

    // Without an assigned material a plain one is made for the texture, as NGUI does.
    public override Material material {
        get {
            if (mMat == null) {
                mMat = new Material(Shader.Find("Unlit/Transparent Colored"));
                mMat.mainTexture = mTexture;
            }
            return mMat;
        }
        set { base.material = value; }
    }

    public Rect uvRect {
        get { return mRect; }
        set { if (mRect != value) { mRect = value; MarkAsChanged(); } }
    }

    public override void MakePixelPerfect() {
        Texture tex = mainTexture;
        if (tex != null) transform.localScale = new Vector3(Mathf.Round(tex.width * mRect.width), Mathf.Round(tex.height * mRect.height), 1f);
        base.MakePixelPerfect();
    }
}
