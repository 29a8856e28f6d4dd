// Stand-in for GoKit's Go (the tween manager): tweens are driven from a hidden object's Update/LateUpdate, created on first use and kept across scene loads.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Go {
    static readonly List<AbstractGoTween> _tweens = new List<AbstractGoTween>();
    static GoKitDriver _driver;
    static int _driverFrame = int.MinValue / 2;

    // A tween of target's named members over duration seconds, started at once.
    public static GoTween to(object target, float duration, GoTweenConfig config) {
        GoTween tween = new GoTween(target, duration, config);
        addTween(tween);
        return tween;
    }

    public static void addTween(AbstractGoTween tween) {
        EnsureDriver();
        if (!_tweens.Contains(tween)) _tweens.Add(tween);
    }

    public static bool removeTween(AbstractGoTween tween) { return _tweens.Remove(tween); }

    public static List<GoTween> tweensWithTarget(object target) {
        List<GoTween> list = new List<GoTween>();
        foreach (AbstractGoTween t in _tweens) {
            GoTween g = t as GoTween;
            if (g != null && ReferenceEquals(g.target, target)) list.Add(g);
        }
        return list;
    }

    // Destroys (without completion handlers) every tween of that target.
    public static void killAllTweensWithTarget(object target) {
        foreach (GoTween t in tweensWithTarget(target)) t.destroy();
    }

    // The driver object is lost when the engine is reset (tests): tweens of the old world go with
    // it. A driver that ran this frame or the last one is taken as alive; otherwise it is looked
    // up among the scene's objects.
    static void EnsureDriver() {
        if (_driver != null) {
            int age = Time.frameCount - _driverFrame;
            if (age == 0 || age == 1) return;
            if (UnityEngine.Object.FindObjectOfType<GoKitDriver>() == _driver) return;
        }
        _tweens.Clear();
        GameObject go = new GameObject("GoKit");
        go.hideFlags = HideFlags.HideInHierarchy;
        UnityEngine.Object.DontDestroyOnLoad(go);
        _driver = go.AddComponent<GoKitDriver>();
        _driverFrame = int.MinValue / 2;
    }

    internal static void Step(GoUpdateType type, float dt) {
        _driverFrame = Time.frameCount;
        if (_tweens.Count == 0) return;
        // Handlers may add or destroy tweens while this runs, hence the copy.
        foreach (AbstractGoTween t in _tweens.ToArray()) {
            if (t.updateType != type || !_tweens.Contains(t)) continue;
            if (t.update(dt)) _tweens.Remove(t);
        }
    }
}

// Hidden component that advances the tweens every frame.
public class GoKitDriver : MonoBehaviour {
    void Update() {
        Go.Step(GoUpdateType.Update, Time.deltaTime);
        Go.Step(GoUpdateType.TimeScaleIndependentUpdate, Time.unscaledDeltaTime);
    }

    void LateUpdate() { Go.Step(GoUpdateType.LateUpdate, Time.deltaTime); }
}
