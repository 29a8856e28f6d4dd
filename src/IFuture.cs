using System;

/// <summary>
/// The untyped face of Future&lt;T&gt;, so that futures of different types can be waited on
/// together (Futures.When, WhenContainer).
/// </summary>
public interface IFuture
{
    event Action<IFuture> StateChanged;
    bool HasSucceeded { get; }
    bool HasFailed { get; }
}
