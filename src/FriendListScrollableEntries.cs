/*
 * Builds a fixed pool of entry objects once, stacked vertically inside a draggable panel. It then
 * rebinds that pool to each new friend list instead of creating entries per friend.
 */
using System.Collections.Generic;
using UnityEngine;

public class FriendListScrollableEntries :  MonoBehaviour 
{
	public GameObject _EntryTemplate;

	public UIDraggablePanel _DraggablePanel;
	/// <summary>
	/// Pool size. Friends past this count have no entry and are not shown.
	/// </summary>
	public int _MaxEntriesToShow = 50;

	private List<MultiFriendSelectorEntry> _entries = new List<MultiFriendSelectorEntry>();

	private void Awake()
	{
		_EntryTemplate.SetActive(false);
		CreateEntries();
	}

	private void CreateEntries()
	{
		for(int i = 0; i < _MaxEntriesToShow; i++)
		{
			// Each entry sits 115 units above the previous one. With the default of 50, y runs
			// from 0 to 115 × 49 = 5635.
			GameObject entry = (GameObject)Instantiate(_EntryTemplate, new Vector3(0, 115*i, 0), Quaternion.identity);
			entry.transform.SetParentMaintainingTransform(transform);
			
			MultiFriendSelectorEntry multiSelectEntry = entry.GetComponent<MultiFriendSelectorEntry>();
			_entries.Add(multiSelectEntry);
		}
		// After reversing, index 0 is the highest entry, so the first friend appears at the top of
		// the stack.
		_entries.Reverse();
	}

	public void PopulateEntries( IList<MultiFriendSelectorFriendModel> friends )
	{
		Debug.Log("PopulateEntries");
		
		// The scroll position is reset before rebinding, so a new list starts from its beginning.
		_DraggablePanel.ResetPosition();
			
		for(int i = 0; i < _entries.Count; i++)
		{
			MultiFriendSelectorEntry entry = _entries[i];
			// Entries with no matching friend are deactivated, so a shorter list leaves no stale
			// rows.
			if(i < friends.Count)
			{
				MultiFriendSelectorFriendModel friend = friends[i];
				entry.Init(friend);
				entry.gameObject.SetActive(true);
			}
			else
			{
				entry.gameObject.SetActive(false);
			}
		}
	}
}
