/*
 * Holds the master friend list and loads it from the cached backend friends list, turning each
 * record into a friend model. Lists with a failed request are dropped. RetrieveFriends empties the
 * list and notifies listeners. It then reports an error at once when there is no network.
 * Otherwise it reports loading, requests the list, shuffles the result and reports completion.
 * Selection helpers then mark friends selected, lock in the selected ones and return the ids of
 * locked-in friends. Filtered and paginated view models listen to its two events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MultiFriendSelectorModel : IMultiFriendSelectorFriendModel
{
	private List<MultiFriendSelectorFriendModel> _friends = new List<MultiFriendSelectorFriendModel>();
	
    public event Action FriendListChangedAction = delegate { };
    public event Action<LoadingState> LoadingStateChanged = delegate { };

	public MultiFriendSelectorModel() {}

	/// <summary>
	/// Returns a future that completes only after ProcessList has converted the backend list, or
	/// has failed it.
	/// </summary>
	private Future<List<MultiFriendSelectorFriendModel>> RequestFriends(BackEndFriendsListCached.FriendsListRequestReason friendsListRequestReason)
	{
		Future<List<MultiFriendSelectorFriendModel>> future = new Future<List<MultiFriendSelectorFriendModel>>();
		Futures.When(BackEndFriendsListCached.GetListFor(friendsListRequestReason, string.Empty)).AllComplete(
			futures => ProcessList(futures.First(), future, friendsListRequestReason));

	    return future;
	}

	private void ProcessList(Future<List<BackEndFriendsListCached.FriendData>> friendDataList, Future<List<MultiFriendSelectorFriendModel>> output, BackEndFriendsListCached.FriendsListRequestReason friendsListRequestReason)
	{
		if (friendDataList.HasSucceeded)
		{
			// Only the None reason counts as playing. RetrieveFriends always uses None, so every
			// loaded friend is marked playing.
			bool isPlaying = friendsListRequestReason == BackEndFriendsListCached.FriendsListRequestReason.None;
			output.Succeeded(friendDataList.Value
				.Select(friendData => new MultiFriendSelectorFriendModel(friendData, isPlaying))
				.Where(friend => SingletonBehaviour<PlayerData>.Instance.LastCurrencyRequestedTimeStamps.CanInteract(friend.FriendData.facebookId) && friend.Name != null)
				.ToList());
		}
		else
		{
			output.Failed();
		}
	}

	public void RetrieveFriends()
	{
		// Clearing and notifying first empties every dependent view before the new load starts.
		_friends.Clear();
		FriendListChangedAction();
	    
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			LoadingStateChanged(LoadingState.LOADING_ERROR);
			return;
		}

		LoadingStateChanged(LoadingState.LOADING);

		Future<List<MultiFriendSelectorFriendModel>> allPlayingFriends = RequestFriends(BackEndFriendsListCached.FriendsListRequestReason.None);

		Futures.When(allPlayingFriends).AllComplete(HandleFriendsListMerge);
	}

	private void HandleFriendsListMerge(List<Future<List<MultiFriendSelectorFriendModel>>> friendsFutures)
	{
		// Any failed request reports an error and leaves the list empty, as RetrieveFriends
		// cleared it.
		if (friendsFutures.Any(future => future.HasFailed))
		{
			LoadingStateChanged(LoadingState.LOADING_ERROR);
			return;
		}

		// Shuffle is called before the list is adopted, so views see that order from the first
		// notification.
		friendsFutures[0].Value.Shuffle();
		_friends = friendsFutures[0].Value;

		Debug.Log("HandleFriendsListMerge " + _friends.Count);

		// The list change is raised before LOADING_COMPLETE, so views have the new list when
		// loading ends.
		FriendListChangedAction();
		LoadingStateChanged(LoadingState.LOADING_COMPLETE);
	}
	
	public void LockInSelectedFriends()
	{
		// Selected friends stay selected when locked in; only locked-in friends are returned by
		// GetSelectedFacebookIds.
		_friends
			.Where(friend => friend.IsSelected)
			.ForEach(friend => friend.IsLockedIn = true);
	    
		FriendListChangedAction();
	}
	
	public void SelectMultipleFriends()
	{
	    // This picks up to the configured count of friends that are neither locked in nor
	    // selected, in list order. For example, with a count of 5 and 3 such friends, all 3 are
	    // selected.
	    int totalToSelect = SingletonBehaviour<MultiFriendSelectorManager>.Instance.MultiFriendSelectorSelectCount;
		Friends
			.Where(friend => !friend.IsLockedIn && !friend.IsSelected)
		    .Take(totalToSelect)
			.ForEach(friend => friend.IsSelected = true);
		
		FriendListChangedAction();
	}

	public void DeselectFriends()
	{
		// This raises no FriendListChangedAction; each friend still raises its own
		// SelectedStateChanged.
		_friends
			.Where(friend => friend.IsSelected)
			.ForEach(friend => friend.IsSelected = false);
	}
	
	public List<string> GetSelectedFacebookIds()
	{
		return _friends
			.Where(friend => friend.IsLockedIn)
			.Select(friend => friend.FriendData.facebookId)
			.ToList();
	}

	public IList<MultiFriendSelectorFriendModel> Friends
	{
		get { return _friends.AsReadOnly(); }
	}
}
