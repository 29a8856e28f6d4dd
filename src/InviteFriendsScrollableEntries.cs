/*
 * Pre-creates _MaxEntriesToShow rows from a hidden template in Awake, spaced 115 units apart in y.
 * PopulateEntries assigns friends to those rows in order, hides unused rows and resets the drag
 * panel. Friends beyond the row count are not shown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InviteFriendsScrollableEntries : MonoBehaviour
{
		public GameObject _EntryTemplate;
		public UIDraggablePanel _DraggablePanel;

		public int _MaxEntriesToShow = 50;

		private List<InviteFriendsEntry> _entries = new List<InviteFriendsEntry>();

		private void Awake()
		{
				_EntryTemplate.SetActive (false);
		  
				CreateEntries ();
		}

		private void CreateEntries()
		{
				for (int i = 0; i < _MaxEntriesToShow; i++) {
						// The position is in world space, and SetParentMaintainingTransform keeps
						// it when reparenting.
						var entryInstance = (GameObject)Instantiate (_EntryTemplate, new Vector3 (0, 115 * i, 0), Quaternion.identity);
						entryInstance.transform.SetParentMaintainingTransform (transform);
						var entryModel = entryInstance.GetComponent<InviteFriendsEntry> ();
						_entries.Add (entryModel);
				}
				// After reversing, index 0 is the highest row. With 50 rows, the first friend
				// lands at y=5635 (115 × 49) and the second at 5520.
				_entries.Reverse ();
		}

		public void PopulateEntries(IList<MultiFriendSelectorFriendModel> friends)
		{
				for (int i = 0; i < _entries.Count; i++) {
						var entry  = _entries [i];
						if (i < friends.Count) {
								var friend = friends [i];
								entry.Init (friend);
								entry.gameObject.SetActive (true);
						} else {
								entry.gameObject.SetActive (false);
						}
				}

				// Resetting after a refill puts the scroll back at its start.
				_DraggablePanel.ResetPosition();
		}
}
