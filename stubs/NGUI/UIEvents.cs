// Stand-in for NGUI's input components (UIEventListener, UIForwardEvents, UIButton, UICheckbox, UISlider, UIInput): they react to the OnPress/OnClick/OnDrag... messages that NGUI's camera (here the player) sends to the object under a finger.
using System;
using System.Linq;
using UnityEngine;

// Hands the messages of its object to delegates.
public class UIEventListener : MonoBehaviour {
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);
    public delegate void ObjectDelegate(GameObject go, GameObject draggedObject);

    public object parameter;
    public VoidDelegate onSubmit;
    public VoidDelegate onClick;
    public VoidDelegate onDoubleClick;
    public BoolDelegate onHover;
    public BoolDelegate onPress;
    public BoolDelegate onSelect;
    public VectorDelegate onDrag;
    public ObjectDelegate onDrop;

    // NGUI's camera only reaches objects whose collider is on, and a disabled button turns it off.
    bool Reachable() {
        Collider c = GetComponent<Collider>();
        if (c != null && !c.enabled) return false;
        UIButton b = GetComponent<UIButton>();
        return b == null || b.isEnabled;
    }

    void OnSubmit() { if (onSubmit != null && Reachable()) onSubmit(gameObject); }
    void OnClick() { if (onClick != null && Reachable()) onClick(gameObject); }
    void OnDoubleClick() { if (onDoubleClick != null && Reachable()) onDoubleClick(gameObject); }
    void OnHover(bool isOver) { if (onHover != null && Reachable()) onHover(gameObject, isOver); }
    void OnPress(bool isPressed) { if (onPress != null && Reachable()) onPress(gameObject, isPressed); }
    void OnSelect(bool selected) { if (onSelect != null && Reachable()) onSelect(gameObject, selected); }
    void OnDrag(Vector2 delta) { if (onDrag != null && Reachable()) onDrag(gameObject, delta); }
    void OnDrop(GameObject go) { if (onDrop != null && Reachable()) onDrop(gameObject, go); }

    // The listener of that object, added on first use.
    public static UIEventListener Get(GameObject go) {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null) listener = go.AddComponent<UIEventListener>();
        return listener;
    }
}

// Passes the chosen messages on to another object.
public class UIForwardEvents : MonoBehaviour {
    public GameObject target;
    public bool onPress = false;
    public bool onClick = false;
    public bool onDrag = false;

    void OnPress(bool pressed) { if (onPress && target != null) target.SendMessage("OnPress", pressed, SendMessageOptions.DontRequireReceiver); }
    void OnClick() { if (onClick && target != null) target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver); }
    void OnDrag(Vector2 delta) { if (onDrag && target != null) target.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver); }
}

// A button: isEnabled also switches its collider, so a disabled button gets no touches.
public class UIButton : MonoBehaviour {
    [SerializeField] bool mEnabled = true;
    public Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);

    public bool isEnabled {
        get {
            Collider c = GetComponent<Collider>();
            return c != null ? c.enabled && mEnabled : mEnabled;
        }
        set {
            mEnabled = value;
            Collider c = GetComponent<Collider>();
            if (c != null) c.enabled = value;
        }
    }
}

// A checkbox: a click flips it; every change is reported to onStateChange.
public class UICheckbox : MonoBehaviour {
    public delegate void OnStateChange(bool state);

    [SerializeField] bool mChecked;
    public OnStateChange onStateChange;

    public bool isChecked {
        get { return mChecked; }
        set {
            if (mChecked == value) return;
            mChecked = value;
            if (onStateChange != null) onStateChange(value);
        }
    }

    void OnClick() { if (enabled) isChecked = !isChecked; }
}

// A slider holding a value from 0 to 1 (in numberOfSteps steps when above 1); every change is
// reported to onValueChange. As NGUI's slider under its camera's touches (the player sends no
// messages for a touch), a finger pressed on its collider sets the value from its place along the
// collider and drags it until lifted; the camera is the one of highest depth drawing its layer.
public class UISlider : MonoBehaviour {
    public delegate void OnValueChange(float val);

    public Transform thumb;
    public int numberOfSteps = 0;
    [SerializeField] float rawValue = 1f;
    public OnValueChange onValueChange;
    int mFinger = -1;

    void Update() {
        BoxCollider box = GetComponent<BoxCollider>();
        Camera cam = Camera.allCameras.LastOrDefault(c => (c.cullingMask & (1 << gameObject.layer)) != 0);
        if (box == null || !box.enabled || cam == null) return;
        foreach (Touch t in Input.touches) {
            // The finger's ray meets the slider's plane (local z = 0) at p, in the collider's units.
            Ray ray = cam.ScreenPointToRay(t.position);
            Vector3 o = transform.InverseTransformPoint(ray.origin), d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            if (d.z == 0f) continue;
            Vector3 p = o - d * (o.z / d.z) - box.center;
            if (t.phase == TouchPhase.Began && mFinger < 0 && Mathf.Abs(p.x) <= box.size.x / 2 && Mathf.Abs(p.y) <= box.size.y / 2) mFinger = t.fingerId;
            if (t.fingerId != mFinger) continue;
            sliderValue = p.x / box.size.x + 0.5f;
            if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) mFinger = -1;
        }
    }

    public float sliderValue {
        get { return Stepped(rawValue); }
        set {
            float before = sliderValue;
            rawValue = Mathf.Clamp01(value);
            float after = sliderValue;
            if (before != after && onValueChange != null) onValueChange(after);
        }
    }

    float Stepped(float v) {
        if (numberOfSteps <= 1) return v;
        return Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
    }
}

// A text input: holds its text, shows defaultText in its label while empty, and hands the text
// to onSubmit when a line is entered.
public class UIInput : MonoBehaviour {
    public delegate void OnSubmit(string inputString);

    public UILabel label;
    public int maxChars = 0;
    [SerializeField] string mText = "";
    [SerializeField] string mDefaultText = "";
    public OnSubmit onSubmit;

    public string text {
        get { return mText; }
        set { mText = value ?? ""; if (maxChars > 0 && mText.Length > maxChars) mText = mText.Substring(0, maxChars); UpdateLabel(); }
    }

    public string defaultText {
        get { return mDefaultText; }
        set { mDefaultText = value ?? ""; UpdateLabel(); }
    }

    void Start() {
        if (mDefaultText.Length == 0 && label != null && mText.Length == 0) mDefaultText = label.text;
        UpdateLabel();
    }

    void UpdateLabel() {
        if (label != null) label.text = mText.Length > 0 ? mText : mDefaultText;
    }

    // Typed characters: backspace deletes, a line end submits, anything else is appended.
    void OnInput(string input) {
        if (!enabled || input == null) return;
        foreach (char ch in input) {
            if (ch == '\b') { if (mText.Length > 0) text = mText.Substring(0, mText.Length - 1); }
            else if (ch == '\n' || ch == '\r') Submit();
            else text = mText + ch;
        }
    }

    public void Submit() {
        if (onSubmit != null) onSubmit(mText);
    }
}
