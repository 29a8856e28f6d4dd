/*
 * Describes the invited-friends reward category with a fixed icon, localisation key, priority
 * name, sound and REWARD_INVITES type. It carries settable slots for the body text, IDs, button
 * handler, requests and entries, which a view fills in. MessageInboxChestView formats this key
 * with the friend names and a reward amount.
 */
using System;
using System.Collections.Generic;

namespace Match3
{
    public class RewardInvitedFriendsMessageInboxData : IMessageInboxData
    {
        #region IMessageInboxData implementation

        public string IconSpriteName
        {
            get { return "Portrait/Diamond"; }
        }

        public string MessageLocalKey
        {
            get { return "MAILBOX_REWARD_INVITED_FRIENDS_BODY_TEXT"; }
        }

        public string BodyText { get; set; }

        public string[] FacebookIDs { get; set; }

        public string Priority
        {
            get { return "1-RewardInviteMessage"; }
        }

        /// <summary>
        /// False, so MessageInboxMultipleEntriesView.AcceptAllRequests skips RequestAccepted;
        /// MessageInboxChestView does not read this flag at all.
        /// </summary>
        public bool FinaliseAcceptOnAttempt { get { return false; } }

        public FacebookUtils.RequestType RequestType
        {
            get { return FacebookUtils.RequestType.REWARD_INVITES; }
        }


        public SoundManager.SoundType Sound
        {
            get { return SoundManager.SoundType.ADD_DIAMONDS; }
        }

        public Action<InboxUISelectorData[]> ButtonAction { get; set; }

        public InboxUISelectorData[] RequestData { get; set; }

        #endregion


        public IEnumerable<InboxUISelectorData> Entries { get; set; }
        public IEnumerable<string> Users { get; set; }
    }
}
