using System;
using System.Collections.Generic;

namespace Match3
{
	/// <summary>
	/// One inbox category (gifts, requests, rewards, system messages): what it shows and what its
	/// button does. The views fill in the entries, users, body text and button action.
	/// </summary>
	public interface IMessageInboxData
	{
		FacebookUtils.RequestType RequestType { get; }
		string MessageLocalKey { get; }
		string IconSpriteName { get; }
		/// <summary>
		/// Sort key; starts with a rank digit ("1-..." first).
		/// </summary>
		string Priority { get; }
		SoundManager.SoundType Sound { get; }
		/// <summary>
		/// True when each request is finalised (removed and deleted) as soon as it is accepted.
		/// </summary>
		bool FinaliseAcceptOnAttempt { get; }

		string BodyText { get; set; }
		Action<InboxUISelectorData[]> ButtonAction { get; set; }
		string[] FacebookIDs { get; set; }
		InboxUISelectorData[] RequestData { get; set; }
		IEnumerable<InboxUISelectorData> Entries { get; set; }
		IEnumerable<string> Users { get; set; }
	}
}
