// Stand-in for the Unity engine's immediate-mode GUI (engine not available here): nothing is drawn; calls return the neutral answer; a window runs its contents function.
using System;

namespace UnityEngine {

    public class GUIContent {
        public string text { get; set; }
        public Texture image { get; set; }
        public string tooltip { get; set; }
        public GUIContent() : this("") { }
        public GUIContent(string text) { this.text = text ?? ""; }
        public GUIContent(Texture image) { this.image = image; text = ""; }
        public GUIContent(string text, Texture image) { this.text = text ?? ""; this.image = image; }
        public GUIContent(string text, string tooltip) { this.text = text ?? ""; this.tooltip = tooltip; }
        public GUIContent(GUIContent src) { text = src.text; image = src.image; tooltip = src.tooltip; }
        public static GUIContent none { get { return new GUIContent(""); } }
    }

    public sealed class GUIStyleState {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;
    }

    public sealed class GUIStyle {
        public string name { get; set; } = "";
        public static implicit operator GUIStyle(string name) { return new GUIStyle { name = name }; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public GUIStyleState onFocused { get; set; } = new GUIStyleState();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset overflow { get; set; } = new RectOffset();
        public FontStyle fontStyle { get; set; }
        public int fontSize { get; set; }
        public Font font { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public bool stretchWidth { get; set; } = true;
        public bool stretchHeight { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        /// <summary>
        /// Unity takes the line height from the font; here it is fontSize plus 3, with 13 used when
        /// fontSize is 0 or less, so a default style gives 16.
        /// </summary>
        public float lineHeight { get { return (fontSize > 0 ? fontSize : 13) + 3; } }

        public GUIStyle() { }
        public GUIStyle(string styleName) { name = styleName ?? ""; }
        /// <summary>
        /// Only the name, font settings, alignment, wrapping, rich text and the normal state are
        /// copied here, while Unity copies the whole style. Hover, active, focused, the on-states,
        /// margins, padding, border, overflow, stretch and fixed sizes keep their defaults in this
        /// stub.
        /// </summary>
        public GUIStyle(GUIStyle other) {
            if (other == null) return;
            name = other.name; fontStyle = other.fontStyle; fontSize = other.fontSize; font = other.font; alignment = other.alignment;
            wordWrap = other.wordWrap; richText = other.richText;
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
        }

        public static GUIStyle none { get { return new GUIStyle(); } }

        // Sizes from a fixed glyph size (7 x lineHeight pixels); there is no font rendering here.
        public Vector2 CalcSize(GUIContent content) {
            int len = content == null || content.text == null ? 0 : content.text.Length;
            return new Vector2(len * 7f + padding.left + padding.right, lineHeight + padding.top + padding.bottom);
        }

        public float CalcHeight(GUIContent content, float width) {
            Vector2 s = CalcSize(content);
            // Wrapping splits only by width, not at words as Unity does. For example, 20
            // characters with no padding measure 140; with wordWrap on and width 60, Ceiling(2.33)
            // gives 3 lines, so the height is 3 × 16 = 48.
            int lines = wordWrap && width > 0f ? Math.Max(1, (int)Math.Ceiling(s.x / width)) : 1;
            return lines * lineHeight + padding.top + padding.bottom;
        }

        public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
        public void Draw(Rect position, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
        public void Draw(Rect position, string text, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { }
        public void Draw(Rect position, GUIContent content, int controlID) { }
    }

    public sealed class GUISkin : ScriptableObject {
        public GUIStyle label { get; set; } = new GUIStyle("label");
        public GUIStyle button { get; set; } = new GUIStyle("button");
        public GUIStyle box { get; set; } = new GUIStyle("box");
        public GUIStyle window { get; set; } = new GUIStyle("window");
        public GUIStyle textField { get; set; } = new GUIStyle("textfield");
        public GUIStyle textArea { get; set; } = new GUIStyle("textarea");
        public GUIStyle toggle { get; set; } = new GUIStyle("toggle");
        public GUIStyle scrollView { get; set; } = new GUIStyle("scrollview");
        public Font font { get; set; }
        /// <summary>
        /// Both lookups always build a fresh style named after the argument, never null, and never
        /// one of this skin's own styles, so GetStyle("button") is not skin.button. In Unity,
        /// FindStyle gives null for an unknown name.
        /// </summary>
        public GUIStyle GetStyle(string styleName) { return new GUIStyle(styleName); }
        public GUIStyle FindStyle(string styleName) { return new GUIStyle(styleName); }
    }

    public sealed class Event {
        static Event _current = new Event();
        /// <summary>
        /// Event.current is never null here, and assigning null installs a fresh event of type
        /// Layout; in Unity it is null outside GUI event handling.
        /// </summary>
        public static Event current { get { return _current; } set { _current = value ?? new Event(); } }
        public EventType type { get; set; } = EventType.Layout;
        public Vector2 mousePosition { get; set; }
        public Vector2 delta { get; set; }
        public int button { get; set; }
        public int clickCount { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public bool shift { get; set; }
        public bool control { get; set; }
        public bool alt { get; set; }
        public bool command { get; set; }
        public bool isMouse { get { return type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseDrag || type == EventType.MouseMove; } }
        public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
        public void Use() { type = EventType.Used; }
    }

    public sealed class GUILayoutOption {
        internal GUILayoutOption() { }
    }

    public static class GUI {
        public delegate void WindowFunction(int id);

        static GUISkin _skin;
        public static GUISkin skin { get { if (_skin == null) _skin = ScriptableObject.CreateInstance<GUISkin>(); return _skin; } set { _skin = value; } }
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, GUIContent content) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, GUIContent content) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        /// <summary>
        /// No click ever happens in this stub, so every Button gives false, whereas Unity gives
        /// true on the click.
        /// </summary>
        public static bool Button(Rect position, string text) { return false; }
        public static bool Button(Rect position, GUIContent content) { return false; }
        public static bool Button(Rect position, string text, GUIStyle style) { return false; }
        public static bool Toggle(Rect position, bool value, string text) { return value; }
        public static string TextField(Rect position, string text) { return text; }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
        /// <summary>
        /// The window function runs once, at once, and the rect comes back unchanged because
        /// nothing can be dragged; Unity runs it later in the GUI pass and gives back the moved
        /// rect.
        /// </summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { func(id); return clientRect; }
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) { func(id); return clientRect; }
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content) { func(id); return clientRect; }
        public static void DragWindow() { }
        public static void DragWindow(Rect position) { }
        public static void BeginGroup(Rect position) { }
        public static void EndGroup() { }
        /// <summary>
        /// The scroll position comes back unchanged, since no input scrolls the view here.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
        public static void EndScrollView() { }
        public static void FocusControl(string name) { }
        public static void SetNextControlName(string name) { }
    }

    public static class GUILayout {
        static GUILayoutOption Opt() { return new GUILayoutOption(); }

        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(GUIContent content, params GUILayoutOption[] options) { }
        public static void Label(Texture image, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { }
        public static void Box(string text, params GUILayoutOption[] options) { }
        public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
        public static bool Button(GUIContent content, params GUILayoutOption[] options) { return false; }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return false; }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) { return value; }
        public static string TextField(string text, params GUILayoutOption[] options) { return text; }
        public static string TextArea(string text, params GUILayoutOption[] options) { return text; }
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(string style, params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(string style, params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style) { return scrollPosition; }
        public static void EndScrollView() { }
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) { func(id); return screenRect; }
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options) { func(id); return screenRect; }
        public static GUILayoutOption Width(float width) { return Opt(); }
        public static GUILayoutOption Height(float height) { return Opt(); }
        public static GUILayoutOption MinWidth(float minWidth) { return Opt(); }
        public static GUILayoutOption MaxWidth(float maxWidth) { return Opt(); }
        public static GUILayoutOption MinHeight(float minHeight) { return Opt(); }
        public static GUILayoutOption MaxHeight(float maxHeight) { return Opt(); }
        public static GUILayoutOption ExpandWidth(bool expand) { return Opt(); }
        public static GUILayoutOption ExpandHeight(bool expand) { return Opt(); }
    }

    public static class GUILayoutUtility {
        /// <summary>
        /// This is always the fixed rect 0,0,1,1, whatever control came last; Unity reports the
        /// last control's rect outside the layout pass.
        /// </summary>
        public static Rect GetLastRect() { return new Rect(0f, 0f, 1f, 1f); }
        /// <summary>
        /// No layout space is reserved here; the rect sits at the origin with the minimum width and
        /// height, and the maximum values are ignored.
        /// </summary>
        public static Rect GetRect(float minWidth, float maxWidth, float minHeight, float maxHeight) { return new Rect(0f, 0f, minWidth, minHeight); }
        public static Rect GetRect(float width, float height) { return new Rect(0f, 0f, width, height); }
        public static Rect GetRect(GUIContent content, GUIStyle style) { Vector2 s = style.CalcSize(content); return new Rect(0f, 0f, s.x, s.y); }
    }

    public static class Gizmos {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawIcon(Vector3 center, string name) { }
    }
}
