// Stand-in for the Facebook Unity SDK's callback object (SDK not available here): runs SDK answers on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The SDK answers through a hidden game object; here each posted answer runs in that object's
/// next Update, so callers never get their callback inside the call that asked for it.
/// </summary>
internal class FacebookCallbacks : MonoBehaviour {
    const string ObjectName = "FacebookStandInCallbacks";
    static FacebookCallbacks _instance;
    static readonly Queue<Action> _pending = new Queue<Action>();

    internal static void Post(Action answer) {
        _pending.Enqueue(answer);
        if (_instance == null || GameObject.Find(ObjectName) == null) {
            GameObject go = new GameObject(ObjectName);
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<FacebookCallbacks>();
        }
    }

    void Update() {
        for (int count = _pending.Count; count > 0 && _pending.Count > 0; count--) {
            _pending.Dequeue()();
        }
    }
}
