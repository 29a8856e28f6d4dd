/*
 * Wraps one backend friend record with selection, lock-in and playing flags, and takes a display
 * name from the cached Facebook data. A setter raises SelectedStateChanged whenever selection is
 * assigned.
 */
using System;

public class MultiFriendSelectorFriendModel
{
    private bool _isSelected = false;

    public Action<bool> SelectedStateChanged = delegate {};

	public MultiFriendSelectorFriendModel(BackEndFriendsListCached.FriendData friendData, bool isPlaying)
	{
		FriendData = friendData;
		IsPlaying = isPlaying;
		FacebookUserData facebookData;
		// Name stays null when the cache has no entry for this id, and the friends model drops
		// such entries.
		if (SingletonBehaviour<DataCacheManager>.Instance.FriendData.TryGetValue(FriendData.facebookId, out facebookData))
		{
		    Name = facebookData.Name;
		}
	}

	public BackEndFriendsListCached.FriendData FriendData { get; private set; }
	public string Name { get; private set; }
	public bool IsSelected
	{
        get { return _isSelected; }
        set
        {
            _isSelected = value;
            // Fires on every assignment, even when the value is unchanged.
            SelectedStateChanged(_isSelected);
        }
    }
	public bool IsPlaying { get; set; }
	public bool IsLockedIn { get; set; }
}
