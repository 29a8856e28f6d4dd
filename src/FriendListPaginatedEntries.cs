/*
 * Binds one page of friends to a fixed, editor-assigned set of entry objects. Each slot shows the
 * friend at its own index, and any slot without a friend is hidden.
 */
using System.Collections.Generic;
using UnityEngine;

public class FriendListPaginatedEntries :  MonoBehaviour 
{
	public GameObject _EntryTemplate;
	public List<GameObject> _Entries;

	private void Awake()
	{
		_EntryTemplate.SetActive(false);
	}

	public void PopulateEntries( IList<MultiFriendSelectorFriendModel> friends )
	{
		int count = 0;
		
		foreach( GameObject entryObject in _Entries )
		{	
			MultiFriendSelectorEntry entry = entryObject.GetComponent<MultiFriendSelectorEntry>();

			// Slots past the friend count are hidden. With 8 slots and 3 friends, slots 3 to 7 are
			// turned off. Friends beyond the slot count are not shown.
			if(count < friends.Count)
			{
				MultiFriendSelectorFriendModel friend = friends[count];
				entry.Init(friend);
				entry.gameObject.SetActive(true);
			}
			else
			{
				entry.gameObject.SetActive(false);
			}

			count++;
		}
	}
}
