using System;
using System.Collections.Generic;

/// <summary>
/// A list of friends for the multi-friend selector: the full model or one of the filtered,
/// searched or switchable views on it.
/// </summary>
public interface IMultiFriendSelectorFriendModel
{
	event Action FriendListChangedAction;
	event Action<LoadingState> LoadingStateChanged;
	IList<MultiFriendSelectorFriendModel> Friends { get; }
}
