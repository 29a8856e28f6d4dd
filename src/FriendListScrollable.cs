/*
 * Shows every friend in one scrolling list. It listens to the model directly and refills the
 * scrollable entries whenever the friend list changes.
 */
using UnityEngine;

public class FriendListScrollable : MultiFriendSelectorFriendList 
{
	public GameObject _FriendEntryTemplate;

	private void Awake()
	{
		_FriendEntryTemplate.SetActive(false);
	}

	/// <summary>
	/// The scrolling list has no mode-specific setup, so the config is ignored.
	/// </summary>
	public override void Setup( MultiFriendSelector.Config config )
	{
	}

	public override void Initialise( IMultiFriendSelectorFriendModel multiFriendSelectorModel )
	{
		Debug.Log("FLS init " + multiFriendSelectorModel.Friends.Count);
		base.Initialise(multiFriendSelectorModel);
		multiFriendSelectorModel.FriendListChangedAction += OnFriendListChanged;
		
		// The subscription above only catches later changes. If friends are already loaded, the
		// list is filled immediately.
		if(multiFriendSelectorModel.Friends.Count > 0)
		{
			OnFriendListChanged();
		}
    }

    protected override void OnFriendListChanged()
    {
    	Debug.Log("OnFriendListChanged " + _model.Friends.Count);
		// The template object carries the entries component. It is activated before being filled,
		// because Awake hid it.
		_FriendEntryTemplate.SetActive(true);
    	_FriendEntryTemplate.GetComponent<FriendListScrollableEntries>().PopulateEntries(_model.Friends);
		base.OnFriendListChanged();
    }
}
