/*
 * Three filtering decorators over a friend-selector model. Each one subscribes to the wrapped
 * model in its constructor and rebuilds its own visible list whenever the source list changes. It
 * then raises its own change event and forwards loading-state changes unchanged. Because each also
 * implements IMultiFriendSelectorFriendModel, the filters can wrap one another. Friends stays
 * empty until the source first raises FriendListChangedAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;


public class LockedInFriendsFilterViewModel : IMultiFriendSelectorFriendModel
{
	IMultiFriendSelectorFriendModel _model;
	/// <summary>
	/// The list is replaced rather than mutated on each refresh, so a read-only view returned
	/// earlier keeps showing the old list.
	/// </summary>
	List<MultiFriendSelectorFriendModel> _visibleFriends = new List<MultiFriendSelectorFriendModel>(); 
	
	public LockedInFriendsFilterViewModel(IMultiFriendSelectorFriendModel model)
	{
		_model = model;
		_model.FriendListChangedAction += UpdatedFriends;
		_model.LoadingStateChanged += UpdateLoadingState;
	}
	
	private void UpdateLoadingState(LoadingState loadingState)
	{
		LoadingStateChanged(loadingState);
	}
	
	private void UpdatedFriends()
	{
		Debug.Log("UpdateFriends locked in " + _model.Friends.Count);
		
		_visibleFriends = 
			(from friend in _model.Friends
			where friend.IsLockedIn == false
 			select friend).ToList<MultiFriendSelectorFriendModel>();

		FriendListChangedAction();
	}
	
	/// <summary>
	/// The event starts with an empty delegate, so raising it with no subscribers does not throw.
	/// </summary>
	public event Action FriendListChangedAction = delegate {};
	
	public IList<MultiFriendSelectorFriendModel> Friends
	{
		get
		{
			// Returns a read-only wrapper, so callers cannot edit the filtered list.
			return _visibleFriends.AsReadOnly();
		}
	}
	
	public event Action<LoadingState> LoadingStateChanged = delegate { };
}



public class NonPlayingFriendsFilterViewModel : IMultiFriendSelectorFriendModel
{
	IMultiFriendSelectorFriendModel _model;
	List<MultiFriendSelectorFriendModel> _visibleFriends = new List<MultiFriendSelectorFriendModel>(); 
	
	public NonPlayingFriendsFilterViewModel(IMultiFriendSelectorFriendModel model)
	{
		_model = model;
		_model.FriendListChangedAction += UpdatedFriends;
		_model.LoadingStateChanged += state => LoadingStateChanged(state);
	}
	
	private void UpdatedFriends()
	{
		// The flag is read only here, so changing it takes effect at the next source change, not
		// immediately.
		if (ShouldFilterKeysAlreadyAccepted)
		{
			// The accepted set is fetched again on every refresh, so tickets accepted since the
			// last update are also excluded.
			var keysAlreadyAccepted = SocialGateInviteManager.GetUsersThatWeHaveAcceptedTicketsFrom();
		
			_visibleFriends = 
				(from friend in _model.Friends
				where friend.IsPlaying == false && keysAlreadyAccepted.Contains(friend.FriendData.facebookId) == false
				select friend).ToList<MultiFriendSelectorFriendModel>();
		}
		else
		{
			_visibleFriends = 
				(from friend in _model.Friends
				where !friend.IsPlaying
				select friend).ToList<MultiFriendSelectorFriendModel>();
		}

		FriendListChangedAction();
	}
	
	public event Action FriendListChangedAction = delegate {};
	
	public IList<MultiFriendSelectorFriendModel> Friends
	{
		get
		{
			return _visibleFriends.AsReadOnly();
		}
	}
	
	/// <summary>
	/// Defaults to false, so only the IsPlaying filter applies unless a caller opts in.
	/// </summary>
	public bool ShouldFilterKeysAlreadyAccepted { get; set; }
	
	public event Action<LoadingState> LoadingStateChanged = delegate { };
}



public class PlayersUserCanAskForKeysFilterViewModel : IMultiFriendSelectorFriendModel
{
	IMultiFriendSelectorFriendModel _model;
	List<MultiFriendSelectorFriendModel> _visibleFriends = new List<MultiFriendSelectorFriendModel>();
	
	public PlayersUserCanAskForKeysFilterViewModel(IMultiFriendSelectorFriendModel model)
	{
		_model = model;
		_model.FriendListChangedAction += UpdatedFriends;
		_model.LoadingStateChanged += state => LoadingStateChanged(state);
	}

	private void UpdatedFriends()
	{
		var keysAlreadyAccepted = SocialGateInviteManager.GetUsersThatWeHaveAcceptedTicketsFrom();
		
		// Unlike the non-playing filter, this one keeps playing friends and removes only those
		// whose tickets were already accepted.
		_visibleFriends = 
			(from friend in _model.Friends
			where keysAlreadyAccepted.Contains(friend.FriendData.facebookId) == false
			select friend).ToList<MultiFriendSelectorFriendModel>();
		
		FriendListChangedAction();
	}
	
	public event Action FriendListChangedAction = delegate {};
	
	public IList<MultiFriendSelectorFriendModel> Friends
	{
		get
		{
			return _visibleFriends.AsReadOnly();
		}
	}
	
	public event Action<LoadingState> LoadingStateChanged = delegate { };
}
