/*
 * Describes the received-ticket inbox category with a localisation key, no sound, a priority name
 * and the GIFT_TICKET type. Its virtual settable members hold the body text, handler, IDs,
 * requests and entries set by a view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
	public class TicketReceivedMessageInboxData : IMessageInboxData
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
			get { return FacebookUtils.RequestType.GIFT_TICKET; }
		}

		public string MessageLocalKey
		{
			get {return "MAILBOX_TICKET_OFFICE_BODY_SENT"; }
		}
		public string Priority
		{
			get { return string.Format( "3-TicketReceivedMessage"); }
		}

		/// <summary>
		/// True, so MessageInboxMultipleEntriesView passes each request to RequestAccepted on
		/// accept.
		/// </summary>
		public virtual bool FinaliseAcceptOnAttempt { get { return true; } }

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
