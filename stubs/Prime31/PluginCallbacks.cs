// Stand-in for the Prime31 plugins' manager object (plugins not available here): runs plugin answers on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The plugins answer through a hidden game object; here each posted answer runs in that object's
/// next Update, never inside the call that asked for it.
/// </summary>
internal class PluginCallbacks : MonoBehaviour {
    const string ObjectName = "Prime31StandInCallbacks";
    static PluginCallbacks _instance;
    static readonly Queue<Action> _pending = new Queue<Action>();

    internal static void Post(Action answer) {
        _pending.Enqueue(answer);
        if (_instance == null || GameObject.Find(ObjectName) == null) {
            GameObject go = new GameObject(ObjectName);
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<PluginCallbacks>();
        }
    }

    void Update() {
        for (int count = _pending.Count; count > 0 && _pending.Count > 0; count--) {
            _pending.Dequeue()();
        }
    }
}
