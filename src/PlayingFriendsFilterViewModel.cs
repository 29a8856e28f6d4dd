/*
 * Exposes only the playing friends of a source model. It can also leave out friends whose tickets
 * have already been accepted. The filtered list is rebuilt only when the source raises
 * FriendListChangedAction, so it stays empty until then. Loading-state events are passed straight
 * through.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class PlayingFriendsFilterViewModel : IMultiFriendSelectorFriendModel
{
	private readonly IMultiFriendSelectorFriendModel _model;
	private List<MultiFriendSelectorFriendModel> _visibleFriends = new List<MultiFriendSelectorFriendModel>();

	public event Action FriendListChangedAction = delegate {};
	public event Action<LoadingState> LoadingStateChanged = delegate {};

	public PlayingFriendsFilterViewModel(IMultiFriendSelectorFriendModel model)
	{
		_model = model;
		_model.FriendListChangedAction += UpdatedFriends;
		_model.LoadingStateChanged += state => LoadingStateChanged(state);
	}

	private void UpdatedFriends()
	{
		// Changing this flag takes effect on the next source change, not immediately.
		if (ShouldFilterKeysAlreadyAccepted)
		{
			// The accepted-ticket ids are fetched once per rebuild and matched against each
			// friend's Facebook id.
			List<string> keysAlreadyAccepted = SocialGateInviteManager.GetUsersThatWeHaveAcceptedTicketsFrom();
			_visibleFriends = _model.Friends.Where(friend => friend.IsPlaying && !keysAlreadyAccepted.Contains(friend.FriendData.facebookId)).ToList();
		}
		else
		{
			_visibleFriends = _model.Friends.Where(friend => friend.IsPlaying).ToList();
		}
		
		FriendListChangedAction();
	}

	public IList<MultiFriendSelectorFriendModel> Friends
	{
		get { return _visibleFriends.AsReadOnly(); }
	}
	
	public bool ShouldFilterKeysAlreadyAccepted { get; set; }
}
