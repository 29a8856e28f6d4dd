/*
 * Fills a fixed set of rows with friends in list order and hides rows past the friend count.
 * Friends beyond the row count are not shown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InviteFriendsPaginatedEntries : MonoBehaviour
{
		public List<GameObject> _Entries;

		public void PopulateEntries(IList<MultiFriendSelectorFriendModel> friends)
		{
				int i = 0;
				foreach (var entry in _Entries) {
						var entryModel  = entry.GetComponent<InviteFriendsEntry> ();
						if (i < friends.Count) {
								var friend = friends [i];
								entryModel.Init (friend);
								entryModel.gameObject.SetActive (true);
						} else {
								entryModel.gameObject.SetActive (false);
						}
						i++;
				}
		}
}
