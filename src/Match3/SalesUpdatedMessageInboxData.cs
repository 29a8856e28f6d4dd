/*
 * Describes the sale-notification inbox category with a fixed icon, localisation key, priority
 * name, UI_SELECT sound and SALES_NOTIFICATION type. The settable properties hold what a view
 * derives or assigns at display time, such as body text, IDs, the accept handler and the request
 * array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    public class SalesUpdatedMessageInboxData : IMessageInboxData
    {
        #region IMessageInboxData implementation

        public string IconSpriteName
        {
            get { return "Fezowl"; }
        }

        public string MessageLocalKey
        {
            get { return "MAILBOX_SALE_NOTIFICATION_BODY_TEXT"; }
        }

        public string BodyText { get; set; }

        public string[] FacebookIDs { get; set; }

        public string Priority
        {
            get { return "2-SaleMessage"; }
        }

        /// <summary>
        /// False, so accepting through MessageInboxMultipleEntriesView does not call
        /// RequestAccepted for these requests.
        /// </summary>
        public bool FinaliseAcceptOnAttempt { get { return false; } }

        public FacebookUtils.RequestType RequestType
        {
            get { return FacebookUtils.RequestType.SALES_NOTIFICATION; }
        }

        public SoundManager.SoundType Sound
        {
            get { return SoundManager.SoundType.UI_SELECT; }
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
