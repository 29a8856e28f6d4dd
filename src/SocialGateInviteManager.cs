/*
 * Tracks social-gate tickets and the users whose tickets have been accepted. Incoming tickets
 * accumulate in memory, with duplicates removed by RequestId. Accepted user IDs live in a save
 * slot that RegisterSaveSlots must create before any accept, clear or read call, and every change
 * is committed through SaveManager. Accepting a ticket raises OnAcceptSocialGateTicket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Opencoding.Console;
using Saving;
using SchizoWeb;
using UnityEngine;

public class SocialGateInviteManager : IRegistersSaveSlots
{
	/// <summary>
	/// This is null until RegisterSaveSlots runs, so earlier accesses throw NullReferenceException.
	/// </summary>
	private static ListSaveable<string> _acceptedSocialGateUserIDs;
	
	private static List<InboxUISelectorData> _allTickets = new List<InboxUISelectorData>();
	public static List<InboxUISelectorData> AllTickets { get { return _allTickets; } }
	
	/// <summary>
	/// The empty default delegate lets the event be raised with no subscribers without a null
	/// check.
	/// </summary>
	public static event Action OnAcceptSocialGateTicket = delegate {};
	
	public static void UpdateAllTickets(List<InboxUISelectorData> latestTickets)
	{
		foreach (InboxUISelectorData ticket in latestTickets)
		{
			// The first ticket with a given RequestId is kept, and later copies are ignored.
			// ClearAllTickets does not touch this list.
			if (!_allTickets.Any(ticketEntry => ticketEntry.RequestId == ticket.RequestId))
				_allTickets.Add(ticket);
		}
	}
	
	// Clears out the currently held accepted tickets
	public static void ClearAllTickets()
	{
		SingletonBehaviour<FacebookRequestManager>.Instance.DeleteAllTicketsGifted();
		
		// The saved list is emptied in place, and Commit then persists the cleared slot.
		List<string> acceptedUsers = (List<string>)_acceptedSocialGateUserIDs.Value;
		acceptedUsers.Clear();
		SingletonBehaviour<SaveManager>.Instance.Commit();
	}
		
	// Returns a list of user IDs who have accepted tickets from us
	public static List<string> GetUsersThatWeHaveAcceptedTicketsFrom() 
	{
		return (List<string>)_acceptedSocialGateUserIDs.Value;
	}

	// Returns the amount of accepted tickets
	public static int NumberOfAcceptedTickets 
	{
		get
		{
			return GetUsersThatWeHaveAcceptedTicketsFrom().Count;
		}
	}

	// Adds the specified user ID to our accepted list.
	public static void AcceptSocialGateTicket(string userID)
	{
		List<string> acceptedUsers = (List<string>)_acceptedSocialGateUserIDs.Value;

		// A repeated user ID is not added twice, but the commit and the event still happen.
		if (!acceptedUsers.Contains(userID))
		{
			acceptedUsers.Add(userID);
		}
		
		SingletonBehaviour<SaveManager>.Instance.Commit();
		OnAcceptSocialGateTicket();
	}
	
	public static void RegisterSaveSlots()
	{
		_acceptedSocialGateUserIDs = SingletonBehaviour<SaveManager>.Instance.Save.RegisterBlobAllPlatforms("acceptedSocialGateRequestIds", new ListSaveable<string>(new List<string>()));
	}
}
