// Stand-in for GoKit's tweens (AbstractGoTween, GoTween, GoTweenChain): a tween changes named fields or properties of its target over frames, then calls its completion handler.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public abstract class AbstractGoTween {
    public GoTweenState state { get; internal set; }
    public float duration { get; protected set; }
    public float delay { get; protected set; }
    public int iterations { get; protected set; }
    public GoLoopType loopType { get; protected set; }
    public GoUpdateType updateType { get; protected set; }
    protected Action<AbstractGoTween> _onComplete;
    protected Action<AbstractGoTween> _onStart;

    public void setOnCompleteHandler(Action<AbstractGoTween> handler) { _onComplete = handler; }
    public void setOnStartHandler(Action<AbstractGoTween> handler) { _onStart = handler; }

    public virtual bool isValid() { return state != GoTweenState.Destroyed; }

    // Runs (again) from where it is, and makes sure Go drives it.
    public void play() {
        if (state == GoTweenState.Destroyed || state == GoTweenState.Complete) return;
        state = GoTweenState.Running;
        Go.addTween(this);
    }

    public void pause() { if (state == GoTweenState.Running) state = GoTweenState.Paused; }

    // Stops for good, without completion handlers.
    public void destroy() {
        if (state == GoTweenState.Destroyed) return;
        state = GoTweenState.Destroyed;
        Go.removeTween(this);
    }

    // Jumps to the end and calls the completion handlers.
    public abstract void complete();

    // Advances by dt seconds; true once the tween is over (finished or destroyed).
    internal abstract bool update(float dt);

    protected void Finish() {
        state = GoTweenState.Complete;
        Go.removeTween(this);
        if (_onComplete != null) _onComplete(this);
    }
}

public class GoTween : AbstractGoTween {
    // One changed member of the target, with its start and end values.
    class Property {
        public string name;
        public object configValue;
        public bool isRelative;
        public PropertyInfo propInfo;
        public FieldInfo fieldInfo;
        public object start, end;

        public Type Type { get { return propInfo != null ? propInfo.PropertyType : fieldInfo.FieldType; } }
        public object Get(object target) { return propInfo != null ? propInfo.GetValue(target, null) : fieldInfo.GetValue(target); }
        public void Set(object target, object v) { if (propInfo != null) propInfo.SetValue(target, v, null); else fieldInfo.SetValue(target, v); }
    }

    public object target { get; private set; }
    readonly List<Property> _props = new List<Property>();
    readonly Func<float, float, float, float, float> _ease;
    float _elapsed;
    bool _started;

    public GoTween(object target, float duration, GoTweenConfig config, Action<AbstractGoTween> onComplete = null) {
        this.target = target;
        this.duration = duration;
        delay = config.delay;
        iterations = config.iterations;
        loopType = config.loopType;
        updateType = config.updateType;
        _ease = GoEase.For(config.easeType);
        _onStart = config.onStartHandler;
        _onComplete = config.onCompleteHandler;
        if (onComplete != null) _onComplete += onComplete;
        state = GoTweenState.Running;
        foreach (GoTweenConfig.Prop p in config.props) {
            Property prop = Bind(target, p.name);
            if (prop == null) {
                Debug.LogError("GoKit: " + (target == null ? "null" : target.GetType().Name) + " has no writable field or property '" + p.name + "'");
                continue;
            }
            prop.configValue = p.endValue;
            prop.isRelative = p.isRelative;
            _props.Add(prop);
        }
    }

    // The member of that name, most derived declaration first (public or not, exact case first).
    static Property Bind(object target, string name) {
        if (target == null) return null;
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        foreach (bool ignoreCase in new[] { false, true }) {
            BindingFlags f = ignoreCase ? flags | BindingFlags.IgnoreCase : flags;
            for (Type t = target.GetType(); t != null; t = t.BaseType) {
                PropertyInfo pi = t.GetProperty(name, f);
                if (pi != null && pi.CanWrite && pi.CanRead && pi.GetIndexParameters().Length == 0) return new Property { name = name, propInfo = pi };
                FieldInfo fi = t.GetField(name, f);
                if (fi != null && !fi.IsInitOnly) return new Property { name = name, fieldInfo = fi };
            }
        }
        return null;
    }

    bool TargetGone() {
        UnityEngine.Object o = target as UnityEngine.Object;
        return target == null || (!ReferenceEquals(o, null) && o == null);
    }

    void Begin() {
        if (_started) return;
        _started = true;
        foreach (Property p in _props) {
            p.start = p.Get(target);
            object endValue = Convert(p.configValue, p.Type, p.start);
            p.end = p.isRelative ? Add(p.start, endValue) : endValue;
        }
        if (_onStart != null) _onStart(this);
    }

    // Sets every property for a time inside the whole run (all iterations).
    void ApplyAt(float time) {
        float position;
        if (duration <= 0f) position = 1f;
        else {
            int iteration = (int)(time / duration);
            float local = time - iteration * duration;
            int last = iterations > 0 ? iterations - 1 : int.MaxValue;
            if (iteration > last) { iteration = last; local = duration; }
            position = _ease(local, 0f, 1f, duration);
            if (loopType == GoLoopType.PingPong && iteration % 2 == 1) position = 1f - position;
        }
        foreach (Property p in _props) p.Set(target, Lerp(p.start, p.end, position));
    }

    float TotalTime { get { return iterations < 0 ? float.PositiveInfinity : duration * iterations; } }

    internal override bool update(float dt) {
        if (state == GoTweenState.Destroyed || state == GoTweenState.Complete) return true;
        if (state != GoTweenState.Running) return false;
        if (TargetGone()) { destroy(); return true; }
        _elapsed += dt;
        if (_elapsed < delay) return false;
        Begin();
        float time = _elapsed - delay;
        if (time >= TotalTime) {
            ApplyAt(TotalTime);
            Finish();
            return true;
        }
        ApplyAt(time);
        return false;
    }

    // Sets the target as it is at that time of the run (0 = the start values).
    public void goTo(float time) {
        if (state == GoTweenState.Destroyed || TargetGone()) return;
        Begin();
        time = Mathf.Clamp(time, 0f, iterations < 0 ? time : TotalTime);
        _elapsed = delay + time;
        ApplyAt(time);
    }

    public override void complete() {
        if (state == GoTweenState.Destroyed || state == GoTweenState.Complete) return;
        if (TargetGone()) { destroy(); return; }
        Begin();
        ApplyAt(iterations < 0 ? duration : TotalTime);
        Finish();
    }

    // Value arithmetic for the member types GoKit tweens: float, int, Vector2, Vector3, Color.
    static object Convert(object v, Type type, object current) {
        if (v == null || v.GetType() == type) return v;
        if (type == typeof(float)) return System.Convert.ToSingle(v);
        if (type == typeof(int)) return System.Convert.ToInt32(v);
        if (type == typeof(Vector3) && v is Vector2) { Vector2 a = (Vector2)v; return new Vector3(a.x, a.y, ((Vector3)current).z); }
        if (type == typeof(Vector2) && v is Vector3) return (Vector2)(Vector3)v;
        return v;
    }

    static object Add(object a, object b) {
        if (a is float) return (float)a + (float)b;
        if (a is int) return (int)a + (int)b;
        if (a is Vector2) return (Vector2)a + (Vector2)b;
        if (a is Vector3) return (Vector3)a + (Vector3)b;
        if (a is Color) return (Color)a + (Color)b;
        return b;
    }

    static object Lerp(object a, object b, float t) {
        if (a is float) return (float)a + ((float)b - (float)a) * t;
        if (a is int) return Mathf.RoundToInt((int)a + ((int)b - (int)a) * t);
        if (a is Vector2) return (Vector2)a + ((Vector2)b - (Vector2)a) * t;
        if (a is Vector3) return (Vector3)a + ((Vector3)b - (Vector3)a) * t;
        if (a is Color) { Color x = (Color)a, y = (Color)b; return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t); }
        return t >= 1f ? b : a;
    }
}

// Tweens run one after the other.
public class GoTweenChain : AbstractGoTween {
    readonly List<AbstractGoTween> _items = new List<AbstractGoTween>();
    int _index;

    public GoTweenChain() {
        iterations = 1;
        state = GoTweenState.Paused;
    }

    public GoTweenChain append(AbstractGoTween tween) {
        Go.removeTween(tween);
        _items.Add(tween);
        duration += tween.delay + tween.duration * Math.Max(1, tween.iterations);
        return this;
    }

    internal override bool update(float dt) {
        if (state == GoTweenState.Destroyed || state == GoTweenState.Complete) return true;
        if (state != GoTweenState.Running) return false;
        while (_index < _items.Count) {
            AbstractGoTween item = _items[_index];
            if (item.state == GoTweenState.Paused) item.state = GoTweenState.Running;
            if (!item.update(dt)) return false;
            dt = 0f;
            _index++;
        }
        Finish();
        return true;
    }

    public override void complete() {
        if (state == GoTweenState.Destroyed || state == GoTweenState.Complete) return;
        for (; _index < _items.Count; _index++) _items[_index].complete();
        Finish();
    }
}
