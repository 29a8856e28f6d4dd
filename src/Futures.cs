/*
 * A one-shot result holder: a producer calls Succeeded with a value or Failed once, and any second
 * call throws InvalidOperationException. Each completion setter raises StateChanged with this
 * future and then Dispose resets the event to an empty handler, so every subscriber hears the
 * completion once and is then dropped. Futures.When wraps several futures in a WhenContainer.
 */
using System;
using UnityEngine;


public class Future<T> : IDisposable, IFuture
{
    /// <summary>
    /// Starts as a no-op lambda so raising it never needs a null check.
    /// </summary>
    public event Action<IFuture> StateChanged = (a) => { };

    public T Value
    {
        get;
        private set;
    }

    private bool _hasSucceeded;
    public bool HasSucceeded
    {
        get
        {
            return _hasSucceeded;
        }
        private set
        {
            _hasSucceeded = value;
            StateChanged(this);
			Dispose();
        }
    }

    private bool _hasFailed;
    public bool HasFailed
    {
        get
        {
            return _hasFailed;
        }
        private set
        {
            _hasFailed = value;
            StateChanged(this);
			Dispose();
        }
    }

    public bool HasCompleted
    {
        get
        {
            return this._hasFailed || this._hasSucceeded;
        }
    }

    public void Succeeded(T value)
    {
        if (HasCompleted)
        {
            throw new InvalidOperationException("Future succeded after already being completed");
        }
		
		Value = value;
        HasSucceeded = true;
    }

    public void Failed()
    {
        if (HasCompleted)
        {
            throw new InvalidOperationException("Future failed after already being completed");
        }
        HasFailed = true;
    }
    
    public void Dispose()
    {
        StateChanged = (a) => { };
    }
}

public static class Futures
{
    public static WhenContainer<T> When<T>(params T[] futures) where T : IFuture
    {
        return new WhenContainer<T>(futures);
    }
}
