/*
 * Builds inbox categories and defines three fixed message kinds. CreateRequest filters the inbox
 * manager's entries to those whose request type matches the category, collects the distinct sender
 * ids, and fills and reports the category only when at least one entry matched. Each data class
 * returns a constant icon, localisation key, sound, priority and request type. Body text, button
 * action, ids and entry lists are plain settable properties for callers to fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Match3
{
	public class MessageInboxCategory
	{
		public static void CreateRequest(IMessageInboxData categoryData, Action<IMessageInboxData> categoryInitialisedAction)
		{
			// ToList evaluates the filter once, so the Any check and the assigned Entries use the
			// same list.
			var entriesForType = SingletonBehaviour<MessageInboxManager>.Instance.InboxData
														 .Where(data => data.TypeAsRequestType == categoryData.RequestType).ToList();

			// DistinctBy keeps the first entry per sender, so entries from A, B, A give users A,
			// B.
			var users = entriesForType.DistinctBy(data => data.FromID)
																.Select(data => data.FromID).ToList();

			// With no matching entries the callback never runs and the category is left unchanged.
			if (entriesForType.Any())
			{
				categoryData.Users = users;
				categoryData.Entries = entriesForType;
				categoryInitialisedAction(categoryData);
			}
		}
	}

	public class RequestCurrencyFakeInboxData : IMessageInboxData
	{
		public string   IconSpriteName 		    { get { return string.Empty; } }
		/// <summary>
		/// False here, whereas the invite and login kinds return true.
		/// </summary>
		public bool     FinaliseAcceptOnAttempt	{ get { return false; } }
		
		public FacebookUtils.RequestType 
			RequestType 			                    { get { return FacebookUtils.RequestType.FAKE_REQUEST_CURRENCY; } }

		public string MessageLocalKey		    { get { return "MAILBOX_CURRENCY_BODY_SENT_FAKE"; } }

		public SoundManager.SoundType 
			Sound						                  { get { return SoundManager.SoundType.ADD_JELLYBEANS; } }

		/// <summary>
		/// string.Format with no arguments and no braces returns the text unchanged.
		/// </summary>
		public string Priority					    { get { return string.Format("2-RequestCurrencyFake"); } }
		
		#region IMessageInboxData members

		public virtual string                 BodyText 			    { get; set; }
		public virtual Action<InboxUISelectorData[]>
		                                      ButtonAction          { get; set; }
		public virtual string[]               FacebookIDs           { get; set; }
		public virtual InboxUISelectorData[]  RequestData           { get; set; }
		public virtual IEnumerable<InboxUISelectorData> 
		                                      Entries               { get; set; }
		public virtual IEnumerable<string>    Users                 { get; set; }
		
		#endregion
	}

  public class InviteFriendsSystemMessageInboxData : IMessageInboxData
  {
    public string IconSpriteName { get { return "Fezowl"; } }

    public string MessageLocalKey { get { return "MAILBOX_INVITE_FRIENDS_BODY_TEXT"; } }

    public SoundManager.SoundType Sound { get { return SoundManager.SoundType.ADD_JELLYBEANS; } }

    public string Priority { get { return string.Format("1-InviteFriendsSystemMessage"); } }

    public virtual FacebookUtils.RequestType RequestType { get { return FacebookUtils.RequestType.INVITE_FRIENDS; } }

    public virtual bool FinaliseAcceptOnAttempt { get { return true; } }

    #region IMessageInboxData members

    public virtual string BodyText { get; set; }
    public virtual Action<InboxUISelectorData[]> ButtonAction { get; set; }
    public virtual string[] FacebookIDs { get; set; }
    public virtual InboxUISelectorData[] RequestData { get; set; }
    public virtual IEnumerable<InboxUISelectorData> Entries { get; set; }
    public virtual IEnumerable<string> Users { get; set; }

    #endregion
  }

  public class FacebookLoginInboxData : IMessageInboxData
	{
		public string         IconSpriteName { get { return "LoginToFacebook"; } }

		public string         MessageLocalKey { get { return "MAILBOX_FACEBOOK_LOGIN_TEXT"; } }
		
		public SoundManager.SoundType 
		                      Sound { get { return SoundManager.SoundType.NONE; } }

		public string         Priority { get { return string.Format("1-FacebookLogin"); } }

		public virtual FacebookUtils.RequestType 
		                      RequestType { get { return FacebookUtils.RequestType.PERFORM_LOGIN; } }
		
		#region IMessageInboxData members

		public virtual string                 BodyText { get; set; }
		public virtual Action<InboxUISelectorData[]> 
		                                      ButtonAction  { get; set; }
		public virtual string[]               FacebookIDs   { get; set; }

		public virtual bool                   FinaliseAcceptOnAttempt { get { return true; } }

		public virtual InboxUISelectorData[]  RequestData   { get; set; }
		public virtual IEnumerable<InboxUISelectorData> 
		                                      Entries       { get; set; }
		public virtual IEnumerable<string>    Users         { get; set; }

		#endregion
	}
}
