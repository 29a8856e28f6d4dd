/*
 * Splits a list of ids into batches sized by the manager's select count.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MultiFriendSelectorUtils
{
	public static List<string> GetFriendsToSendTo(List<string> friends)
	{
		int totalToSend = SingletonBehaviour<MultiFriendSelectorManager>.Instance.MultiFriendSelectorSelectCount;
		// Returns the first N ids without changing the input.
		return friends.Take(totalToSend).ToList();
	}

	public static List<string> GetRemainingFriendsToSendTo(List<string> friends)
	{
	    int totalSent = SingletonBehaviour<MultiFriendSelectorManager>.Instance.MultiFriendSelectorSelectCount;
		
		if (friends.Count >= totalSent)
		{
			// The input list is changed in place and the same list is returned. With 7 ids and N =
			// 5, 2 remain; with fewer than N ids, none remain.
			friends.RemoveRange(0, totalSent);
		}
		else
		{
            friends.Clear();
		}

		return friends;
	}
}
