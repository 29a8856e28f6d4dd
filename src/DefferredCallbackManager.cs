/*
 * Queues actions from any thread and runs them on the next Update of this component. It also
 * offers delayed callbacks through coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System;

public class DefferredCallbackManager : DependableSingleton<DefferredCallbackManager>
{
    private object _lockObject = new object();
    private List<Action> _defferredCallbacks = new List<Action>();

    private void Update()
    {
        List<Action> callbacks = null;
        lock (_lockObject)
        {
            // The queue is copied and cleared under the lock, then invoked outside it. A callback
            // that adds another therefore does not block, and the added one runs on the following
            // frame.
            callbacks = _defferredCallbacks.ToList();
            _defferredCallbacks.Clear();
        }
        
        foreach(Action callback in callbacks)
        {
            callback.Invoke();
        }
    }

    public void AddCallback(Action callback)
    {
        lock(_lockObject)
        {
            _defferredCallbacks.Add(callback);
        }
    }

    public void WaitAndCallback(float waitTime, Action callback)
    {
        StartCoroutine(WaitAndCallbackCoroutine(waitTime, callback));
    }

    /// <summary>
    /// Waits in real time, so it keeps counting when Time.timeScale is zero, unlike
    /// WaitAndCallbackCoroutine, which uses WaitForSeconds.
    /// </summary>
    public IEnumerator TimescaleIndependentWaitForSeconds( float waitTime )
    {
        float endTime = Time.realtimeSinceStartup + waitTime;
        while( endTime > Time.realtimeSinceStartup )
        {
            yield return null;
        }
    }

    private IEnumerator WaitAndCallbackCoroutine(float waitTime, Action callback)
    {
        yield return new WaitForSeconds( waitTime );
        callback();
    }

    protected override void Awake()
    {
        base.Awake();

        Ready();
    }
}
