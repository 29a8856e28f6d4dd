/*
 * Shows one friend row with name and picture. It shows either an invite button or an invited
 * marker, depending on whether the friend's Facebook ID is in the inbox manager's
 * invited-for-diamonds set. Clicking invite hands this entry to InviteFriendsView.
 */
using UnityEngine;

public class InviteFriendsEntry : MonoBehaviour
{
	public UILabel _NameLabel;
	public FacebookUITextureLookup _Picture;
	public GameObject _InviteButton;
	public GameObject _InvitedButton;

	private MultiFriendSelectorFriendModel _friend;

	public void Init(MultiFriendSelectorFriendModel friend)
	{
		_friend = friend;
		_NameLabel.FormatFromLocaKey(_friend.Name);
		_Picture.SetData(_friend.FriendData.facebookId, null);

		bool canBeClicked = CanBeInvited();
		_InviteButton.SetActive(canBeClicked);
		_InvitedButton.SetActive(!canBeClicked);

		// Rows are re-initialised for other friends, so the click handler is added only once.
		// OnPressed passes this entry, which holds whatever friend was set last.
		if (UIEventListener.Get(_InviteButton).onClick == null) {
			UIEventListener.Get(_InviteButton).onClick += delegate {
				OnPressed();
			};
		} 
	}

	public MultiFriendSelectorFriendModel Friend
	{
		get { return _friend; }
	}

	public void HideInviteButton() {
		_InviteButton.SetActive(false);
		_InvitedButton.SetActive(true);
	}

	private void OnPressed()
	{
		SingletonBehaviour<InviteFriendsView>.Instance.OnEntryClicked(this);
	}

	private bool CanBeInvited()
	{
		return !SingletonBehaviour<MessageInboxManager>.Instance.FriendsInvitedForDiamonds.Contains(_friend.FriendData.facebookId);
	}
}
