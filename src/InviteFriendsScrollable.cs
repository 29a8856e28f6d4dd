/*
 * Shows every friend in one scrolling list by refilling the template's
 * InviteFriendsScrollableEntries whenever the model's list changes. Initialise subscribes first,
 * then fills at once only if friends are already present.
 */
using UnityEngine;

public class InviteFriendsScrollable : MultiFriendSelectorFriendList
{
	public GameObject _FriendEntryTemplate;

	private void Awake() {
		_FriendEntryTemplate.SetActive(false);
	}

	public override void Setup(MultiFriendSelector.Config config) {

	}

	public override void Initialise(IMultiFriendSelectorFriendModel multiFriendSelectorModel) {
		base.Initialise(multiFriendSelectorModel);
		multiFriendSelectorModel.FriendListChangedAction += OnFriendListChanged;
		 if (multiFriendSelectorModel.Friends.Count > 0) {
			OnFriendListChanged();
		}
	}

	protected override void OnFriendListChanged()
	{
		// The template is hidden in Awake and shown only when there is a list to fill.
		_FriendEntryTemplate.SetActive(true);
		_FriendEntryTemplate.GetComponent<InviteFriendsScrollableEntries>().PopulateEntries(_model.Friends);
		base.OnFriendListChanged();
	}

}
