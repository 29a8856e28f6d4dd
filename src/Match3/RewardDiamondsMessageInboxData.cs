/*
 * Describes the diamond-reward inbox category with a fixed icon, localisation key, priority name,
 * sound and REWARD_DIAMONDS type. The settable members (body text, IDs, button handler, request
 * array and entries) are written and read by the inbox view that shows the category. Entries is
 * what both views group or deduplicate to build the card.
 */
using System;
using System.Collections.Generic;


namespace Match3
{
    public class RewardDiamondsMessageInboxData : IMessageInboxData
    {
        #region IMessageInboxData implementation

        public string IconSpriteName
        {
            get { return "Portrait/Diamond"; }
        }

        public string MessageLocalKey
        {
            get { return "MAILBOX_REWARD_DIAMONDS_BODY_TEXT"; }
        }

        public string BodyText { get; set; }

        public string[] FacebookIDs { get; set; }

        public string Priority
        {
            get { return "1-RewardDiamondsMessage"; }
        }

        /// <summary>
        /// With true, MessageInboxMultipleEntriesView calls RequestAccepted for each request,
        /// duplicates included.
        /// </summary>
        public bool FinaliseAcceptOnAttempt { get { return true; } }

        public FacebookUtils.RequestType RequestType
        {
            get { return FacebookUtils.RequestType.REWARD_DIAMONDS; }
        }


        public SoundManager.SoundType Sound
        {
            get { return SoundManager.SoundType.ADD_DIAMONDS; }
        }

        public Action<InboxUISelectorData[]> ButtonAction { get; set; }

        public InboxUISelectorData[] RequestData { get; set; }

        #endregion

        public IEnumerable<InboxUISelectorData> Entries {
            get;
            set;
        }
        public IEnumerable<string> Users {
            get;
            set;
        }
    }

}
