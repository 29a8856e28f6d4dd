/*
 * Shows one friend in a list row and keeps its checkbox and the friend's selected flag in step
 * both ways. Rows are reused, so Init rebinds a row to a different friend.
 */
using UnityEngine;

public class MultiFriendSelectorEntry :  MonoBehaviour 
{
	public UILabel _NameLabel;
	public FacebookUITextureLookup _Picture;
	public UICheckbox _Checkbox;

	private MultiFriendSelectorFriendModel _friend;
	
	private void Awake()
	{
		_Checkbox.onStateChange += HandleCheckboxStateChange;
	}

	public void Init(MultiFriendSelectorFriendModel friend)
	{
		// Unhooks from the previous friend, so a reused row stops mirroring that friend's
		// selection changes.
		if(_friend != null)
		{
			_friend.SelectedStateChanged -= UpdateSelectedState;
		}
		_friend = friend;
		_friend.SelectedStateChanged += UpdateSelectedState;

		_NameLabel.FormatFromLocaKey(_friend.Name);
		_Picture.SetData(_friend.FriendData.facebookId, null);
		// Sets the checkbox to the friend's current selection. Later changes arrive through
		// UpdateSelectedState.
		_Checkbox.isChecked = friend.IsSelected;
	}

	private void UpdateSelectedState(bool state)
	{
		_Checkbox.isChecked = state;
	}

    private void HandleCheckboxStateChange(bool state)
    {
        // Ticking the box writes straight back to the bound friend, so selection lives in the
        // model rather than the row.
        _friend.IsSelected = state;
    }
}
