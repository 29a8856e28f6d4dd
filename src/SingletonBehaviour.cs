using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One live instance per type T, reached through the static Instance. The instance is whatever
/// object of that type wakes up first (a scene object or an instantiated prefab); nothing is
/// created here. A second object of the same type is logged and destroyed.
/// </summary>
public abstract class SingletonBehaviour<T> : MonoBehaviour where T : Component
{
    private static T _instance;
    private static readonly List<Action> _whenAwake = new List<Action>();

    /// <summary>
    /// Null before the instance wakes up and once it is destroyed.
    /// </summary>
    public static T Instance
    {
        get { return (UnityEngine.Object)_instance != null ? _instance : null; }
    }

    /// <summary>
    /// Runs the action now when the instance exists, otherwise as soon as it wakes up.
    /// </summary>
    public static void WhenReady(Action onReady)
    {
        if (Instance != null)
        {
            onReady();
            return;
        }
        _whenAwake.Add(onReady);
    }

    protected virtual void Awake()
    {
        T self = this as T;
        if (Instance != null && Instance != self)
        {
            Debug.LogWarning("A second " + typeof(T).Name + " woke up on '" + name + "'; it is destroyed and the first one is kept.");
            Destroy(gameObject);
            return;
        }
        _instance = self;

        Action[] waiting = _whenAwake.ToArray();
        _whenAwake.Clear();
        foreach (Action action in waiting)
        {
            action();
        }
    }

    protected virtual void OnDestroy()
    {
        if ((object)_instance == this)
        {
            _instance = null;
        }
    }
}
