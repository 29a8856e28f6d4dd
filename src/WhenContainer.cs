/*
 * Waits on a set of futures and runs one callback when a chosen condition holds: all or any of
 * them complete, succeed or fail. Registering a callback checks the condition at once. If it does
 * not hold yet, a StateChanged handler that rechecks on every change is attached to each future. A
 * container takes exactly one callback and returns a new container over the same futures for
 * chaining. Handlers are never detached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WhenContainer<T> where T : IFuture {

    private enum WhenType
    {
        ALL_COMPLETE,
        ANY_COMPLETE,
        ALL_SUCCESFUL,
        ALL_FAILED,
        ANY_SUCCESFUL,
        ANY_FAILED
    }

    /// <summary>
    /// Filled once in the constructor. The callback always receives this whole list, not just the
    /// future that triggered it.
    /// </summary>
    private readonly List<T> _futures = new List<T>();
    private Action<List<T>> _callback;
    private WhenType _whenType;
    // Set when an any-condition has run the callback, so later futures do not run it again.
    private bool _anyFired;

    public WhenContainer(IEnumerable<T> futures)
    {
        _futures.AddRange(futures);
    }

    public WhenContainer<T> AllComplete(Action<List<T>> callback)
    {
        return RegisterCallback(callback, WhenType.ALL_COMPLETE);
    }

    public WhenContainer<T> AnyComplete(Action<List<T>> callback)
    {
        return RegisterCallback(callback, WhenType.ANY_COMPLETE);
    }

    public WhenContainer<T> AllSuccessful(Action<List<T>> callback)
    {
        return RegisterCallback(callback, WhenType.ALL_SUCCESFUL);
    }

    public WhenContainer<T> AllFailed(Action<List<T>> callback)
    {
        return RegisterCallback(callback, WhenType.ALL_FAILED);
    }

    public WhenContainer<T> AnySuccesful(Action<List<T>> callback)
    {
        return RegisterCallback(callback, WhenType.ANY_SUCCESFUL);
    }

    public WhenContainer<T> AnyFailed(Action<List<T>> callback)
    {
        return RegisterCallback(callback, WhenType.ANY_FAILED);
    }

    private WhenContainer<T> RegisterCallback(Action<List<T>> callback, WhenType whenType)
    {
        // A second registration on the same container throws; chained calls avoid this because
        // each call returns a fresh container.
        if (_callback != null)
        {
            throw new InvalidOperationException("Callback already attached to this WhenContainer");
        }
        
        _callback = callback;

        switch (whenType)
        {
            case WhenType.ALL_COMPLETE:
                SetupAllFuturesComplete();
                break;
            case WhenType.ALL_SUCCESFUL:
                SetupAllFuturesSuccesful();
                break;
            case WhenType.ALL_FAILED:
                SetupAllFuturesFailed();
                break;
            case WhenType.ANY_COMPLETE:
                SetupAnyFutureComplete();
                break;
            case WhenType.ANY_SUCCESFUL:
                SetupAnyFutureSuccesful();
                break;
            case WhenType.ANY_FAILED:
                SetupAnyFutureFailed();
                break;
            }
        
        // Example: AllComplete(a).AnyFailed(b) registers b on the new container, whose handlers
        // and _anyFired flag are separate from those of a.
        return new WhenContainer<T>(_futures);
    }

    private void SetupAllFuturesComplete()
    {
        // If the check passes immediately, the callback runs here, inside the registering call,
        // and no handlers are attached.
        if (!CheckAllFuturesAreComplete())
        {

            // The all-conditions have no once-only flag, so each later StateChanged that finds the
            // condition true runs the callback again.
            _futures.ForEach(future => 
                                 future.StateChanged += f => CheckAllFuturesAreComplete());

        }      
    }

    private bool CheckAllFuturesAreComplete()
    {
        // With an empty future list, All is true, so the callback runs straight away with an empty
        // list.
        if (_futures.All(future => future.HasSucceeded || future.HasFailed))
        {
            _callback(_futures);
            return true;
        }

        return false;
    }

    private void SetupAllFuturesSuccesful()
    {
        if (!CheckAllFuturesAreSuccesful())
        {
            _futures.ForEach(future =>
                                 future.StateChanged += f => CheckAllFuturesAreSuccesful());
        }
    }

    private bool CheckAllFuturesAreSuccesful()
    {
        // Once any future fails, this can never hold, so the callback does not run at all.
        if (_futures.All(future => future.HasSucceeded))
        {
            _callback(_futures);
            return true;
        }

        return false;
    }

    private void SetupAllFuturesFailed()
    {
        if (!CheckAllFuturesFailed())
        {
            _futures.ForEach(future =>
                                 future.StateChanged += f => CheckAllFuturesFailed());
        }
    }

    private bool CheckAllFuturesFailed()
    {
        // Likewise, this never holds once any future succeeds.
        if (_futures.All(future => future.HasFailed))
        {
            _callback(_futures);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Each future is checked on its own; the first one found complete runs the callback, once.
    /// </summary>
    private void SetupAnyFutureComplete()
    {
        // With an empty future list, nothing is checked or attached, so an any-condition never
        // runs its callback.
        _futures.ForEach(future =>
                             {
                                 if (!CheckAnyFutureComplete(future))
                                 {
                                     // A future that did not run the callback here gets a handler.
                                     future.StateChanged += f => CheckAnyFutureComplete(f);
                                 }
                             });
    }

    private bool CheckAnyFutureComplete(IFuture futureThatChangedState)
    {
        // Only the future that changed is tested. A future that is already complete at
        // registration runs the callback during setup.
        if (!_anyFired && (futureThatChangedState.HasFailed || futureThatChangedState.HasSucceeded))
        {
            _anyFired = true;
            _callback(_futures);
            return true;
        }

        return false;
    }

    private void SetupAnyFutureSuccesful()
    {
        _futures.ForEach(future =>
                             {
                                 if (!CheckAnyFutureSuccesful(future))
                                 {
                                     future.StateChanged += f => CheckAnyFutureSuccesful(f);
                                 }
                             });
    }

    private bool CheckAnyFutureSuccesful(IFuture futureThatChangedState)
    {
        // Only succeeded futures count here; a failure leaves the condition waiting on the rest.
        if (!_anyFired && futureThatChangedState.HasSucceeded)
        {
            _anyFired = true;
            _callback(_futures);
            return true;
        }

        return false;
    }

    private void SetupAnyFutureFailed()
    {
        _futures.ForEach(future =>
                             {
                                 if (!CheckAnyFutureFailed(future))
                                 {
                                     future.StateChanged += f => CheckAnyFutureFailed(f);
                                 }
                             });
    }

    private bool CheckAnyFutureFailed(IFuture futureThatChangedState)
    {
        // Mirrors CheckAnyFutureSuccesful, but is triggered by the first failed future.
        if (!_anyFired && futureThatChangedState.HasFailed)
        {
            _anyFired = true;
            _callback(_futures);
            return true;
        }

        return false;
    }
}
