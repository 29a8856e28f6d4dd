// Stand-in for GoKit's tween settings (GoTweenConfig) and its enums.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only ten ease types are listed here. GoKit's own GoEaseType also has other curves, such as Back,
/// Elastic and Bounce.
/// </summary>
public enum GoEaseType { Linear, SineIn, SineOut, SineInOut, QuadIn, QuadOut, QuadInOut, CubicIn, CubicOut, CubicInOut }

public enum GoLoopType { RestartFromBeginning, PingPong }

// TimeScaleIndependentUpdate runs on unscaled time, so it goes on while the game is paused.
public enum GoUpdateType { Update, LateUpdate, TimeScaleIndependentUpdate }

public enum GoTweenState { Running, Paused, Complete, Destroyed }

// What a tween changes (named fields or properties of its target, each to an end value) and how.
// One config may be shared by several tweens: each tween reads its own start values.
public class GoTweenConfig {
    internal class Prop {
        public string name;
        public object endValue;
        public bool isRelative;
    }

    internal List<Prop> props = new List<Prop>();
    internal float delay;
    internal int iterations = 1;
    internal GoLoopType loopType = GoLoopType.RestartFromBeginning;
    internal GoEaseType easeType = GoEaseType.Linear;
    internal GoUpdateType updateType = GoUpdateType.Update;
    internal Action<AbstractGoTween> onCompleteHandler;
    internal Action<AbstractGoTween> onStartHandler;

    GoTweenConfig Add(string name, object endValue, bool isRelative) {
        props.Add(new Prop { name = name, endValue = endValue, isRelative = isRelative });
        return this;
    }

    public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false) { return Add(propertyName, endValue, isRelative); }
    public GoTweenConfig intProp(string propertyName, int endValue, bool isRelative = false) { return Add(propertyName, endValue, isRelative); }
    public GoTweenConfig vector2Prop(string propertyName, Vector2 endValue, bool isRelative = false) { return Add(propertyName, endValue, isRelative); }
    public GoTweenConfig vector3Prop(string propertyName, Vector3 endValue, bool isRelative = false) { return Add(propertyName, endValue, isRelative); }
    public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false) { return Add(propertyName, endValue, isRelative); }

    // Shortcuts for a Transform target.
    public GoTweenConfig scale(Vector3 endValue, bool isRelative = false) { return Add("localScale", endValue, isRelative); }
    public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false) { return Add("localPosition", endValue, isRelative); }
    public GoTweenConfig position(Vector3 endValue, bool isRelative = false) { return Add("position", endValue, isRelative); }

    public GoTweenConfig setDelay(float seconds) { delay = seconds; return this; }

    // Number of runs (-1: forever); PingPong runs every second one backwards.
    public GoTweenConfig setIterations(int count) { iterations = count; return this; }
    public GoTweenConfig setIterations(int count, GoLoopType loop) { iterations = count; loopType = loop; return this; }

    public GoTweenConfig setEaseType(GoEaseType ease) { easeType = ease; return this; }
    public GoTweenConfig setUpdateType(GoUpdateType type) { updateType = type; return this; }

    public GoTweenConfig onComplete(Action<AbstractGoTween> handler) { onCompleteHandler = handler; return this; }
    public GoTweenConfig onStart(Action<AbstractGoTween> handler) { onStartHandler = handler; return this; }
}

// Penner's easing equations: t elapsed time, b start, c change, d duration.
public static class GoEaseLinear {
    public static float EaseNone(float t, float b, float c, float d) { return c * t / d + b; }
}

public static class GoEaseSinusoidal {
    public static float EaseIn(float t, float b, float c, float d) { return -c * Mathf.Cos(t / d * (Mathf.PI / 2f)) + c + b; }
    public static float EaseOut(float t, float b, float c, float d) { return c * Mathf.Sin(t / d * (Mathf.PI / 2f)) + b; }
    public static float EaseInOut(float t, float b, float c, float d) { return -c / 2f * (Mathf.Cos(Mathf.PI * t / d) - 1f) + b; }
}

public static class GoEaseQuadratic {
    public static float EaseIn(float t, float b, float c, float d) { t /= d; return c * t * t + b; }
    public static float EaseOut(float t, float b, float c, float d) { t /= d; return -c * t * (t - 2f) + b; }
    public static float EaseInOut(float t, float b, float c, float d) {
        t /= d / 2f;
        if (t < 1f) return c / 2f * t * t + b;
        t -= 1f;
        return -c / 2f * (t * (t - 2f) - 1f) + b;
    }
}

public static class GoEaseCubic {
    public static float EaseIn(float t, float b, float c, float d) { t /= d; return c * t * t * t + b; }
    public static float EaseOut(float t, float b, float c, float d) { t = t / d - 1f; return c * (t * t * t + 1f) + b; }
    public static float EaseInOut(float t, float b, float c, float d) {
        t /= d / 2f;
        if (t < 1f) return c / 2f * t * t * t + b;
        t -= 2f;
        return c / 2f * (t * t * t + 2f) + b;
    }
}

internal static class GoEase {
    internal static Func<float, float, float, float, float> For(GoEaseType type) {
        switch (type) {
            case GoEaseType.SineIn: return GoEaseSinusoidal.EaseIn;
            case GoEaseType.SineOut: return GoEaseSinusoidal.EaseOut;
            case GoEaseType.SineInOut: return GoEaseSinusoidal.EaseInOut;
            case GoEaseType.QuadIn: return GoEaseQuadratic.EaseIn;
            case GoEaseType.QuadOut: return GoEaseQuadratic.EaseOut;
            case GoEaseType.QuadInOut: return GoEaseQuadratic.EaseInOut;
            case GoEaseType.CubicIn: return GoEaseCubic.EaseIn;
            case GoEaseType.CubicOut: return GoEaseCubic.EaseOut;
            case GoEaseType.CubicInOut: return GoEaseCubic.EaseInOut;
            default: return GoEaseLinear.EaseNone;
        }
    }
}
