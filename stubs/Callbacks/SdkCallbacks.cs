// Stand-in for the hidden game object through which the device SDKs (Facebook, Prime31) answer: runs their answers on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The SDKs answer through a hidden game object; here each posted answer runs in that object's
/// next Update, never inside the call that asked for it.
/// </summary>
internal class SdkCallbacks : MonoBehaviour {
    const string ObjectName = "SdkStandInCallbacks";
    static SdkCallbacks _instance;
    static readonly Queue<Action> _pending = new Queue<Action>();

    internal static void Post(Action answer) {
        _pending.Enqueue(answer);
        if (_instance == null || GameObject.Find(ObjectName) == null) {
            GameObject go = new GameObject(ObjectName);
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<SdkCallbacks>();
        }
    }

    void Update() {
        for (int count = _pending.Count; count > 0 && _pending.Count > 0; count--) {
            _pending.Dequeue()();
        }
    }
}
