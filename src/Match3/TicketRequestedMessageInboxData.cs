/*
 * Describes the requested-tickets inbox category with a localisation key, no sound, a priority
 * name and the REQUEST_TICKETS type. Its virtual settable members hold the body text, handler,
 * IDs, requests and entries that a view sets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
	public class TicketRequestedMessageInboxData : IMessageInboxData
	{
		#region Implemented members

		public string IconSpriteName
		{
			get { return string.Empty; }
		}

		public SoundManager.SoundType Sound
		{
			get { return SoundManager.SoundType.NONE; }
		}
		public FacebookUtils.RequestType RequestType
		{
			get { return FacebookUtils.RequestType.REQUEST_TICKETS; }
		}

		public string MessageLocalKey
		{
			get {return "MAILBOX_TICKET_OFFICE_BODY_ASKED"; }
		}

		/// <summary>
		/// False, so MessageInboxMultipleEntriesView.AcceptAllRequests does not call
		/// RequestAccepted for these.
		/// </summary>
		public bool FinaliseAcceptOnAttempt
		{
			get { return false; }
		}

		public string Priority
		{
			get { return string.Format( "3-TicketRequestedMessage"); }
		}

		public virtual string BodyText
		{
			get;
			set;
		}

		public virtual Action<InboxUISelectorData[]> ButtonAction
		{
			get;
			set;
		}

		public virtual string[] FacebookIDs
		{
			get;
			set;
		}

		public virtual InboxUISelectorData[] RequestData
		{
			get;
			set;
		}

		#endregion


		public virtual IEnumerable<InboxUISelectorData> Entries {
			get;
			set;
		}
		public virtual IEnumerable<string> Users {
			get;
			set;
		}
	}
    
}
