// Stand-in for NGUI's tweens (UITweener, TweenPosition): a component that moves a value from its start to its end over its duration, then reports onFinished.
using System;
using UnityEngine;

public abstract class UITweener : MonoBehaviour {
    public delegate void OnFinished(UITweener tween);

    public float duration = 1f;
    public bool ignoreTimeScale = true;
    // Called once when the tween reaches its end; cleared before the call, so each Begin gets
    // its own handlers (callers add one with += after every Begin).
    public OnFinished onFinished;
    float mFactor;

    public float tweenFactor { get { return mFactor; } }

    void Update() {
        float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        mFactor = duration > 0f ? mFactor + delta / duration : 1f;
        if (mFactor < 1f) {
            Sample(mFactor, false);
            return;
        }
        mFactor = 1f;
        Sample(1f, true);
        enabled = false;
        OnFinished handlers = onFinished;
        onFinished = null;
        if (handlers != null) handlers(this);
    }

    public void Sample(float factor, bool isFinished) { OnUpdate(Mathf.Clamp01(factor), isFinished); }

    protected abstract void OnUpdate(float factor, bool isFinished);

    public void Reset() { mFactor = 0f; Sample(0f, false); }

    // The T tween of go (added when missing), restarted with that duration.
    public static T Begin<T>(GameObject go, float duration) where T : UITweener {
        T comp = go.GetComponent<T>();
        if (comp == null) comp = go.AddComponent<T>();
        comp.duration = duration;
        comp.mFactor = 0f;
        comp.enabled = true;
        return comp;
    }
}

// Moves its object's local position from 'from' to 'to'.
public class TweenPosition : UITweener {
    public Vector3 from;
    public Vector3 to;

    public Vector3 position {
        get { return transform.localPosition; }
        set { transform.localPosition = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) {
        position = from + (to - from) * factor;
    }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos) {
        TweenPosition comp = Begin<TweenPosition>(go, duration);
        comp.from = comp.position;
        comp.to = pos;
        if (duration <= 0f) {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
        return comp;
    }
}
