/*
 * Describes the received-soft-currency inbox category with a localisation key, sound, priority
 * name and GIFT_CURRENCY type. The virtual settable members carry the per-display data (body text,
 * button handler, IDs, requests and entries) written by an inbox view.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace Match3
{
    public class SoftCurrenyReceivedMessageInboxData : IMessageInboxData
    {
        #region IMessageInboxData implementation

        /// <summary>
        /// True makes MessageInboxMultipleEntriesView.AcceptAllRequests call RequestAccepted for
        /// each request in the batch.
        /// </summary>
        public virtual bool FinaliseAcceptOnAttempt
        {
            get { return true; }
        }

        public string IconSpriteName
        {
            get { return string.Empty; }
        }

        public FacebookUtils.RequestType RequestType
        {
            get { return FacebookUtils.RequestType.GIFT_CURRENCY; }
        }

        public string MessageLocalKey
        {
            get { return "MAILBOX_CURRENCY_BODY_SENT"; }
        }

        public SoundManager.SoundType Sound
        {
            get { return SoundManager.SoundType.ADD_JELLYBEANS; }
        }

        public string Priority
        {
            // Format without arguments returns this literal, which the views set as their
            // transform name.
            get { return string.Format("3-SoftCurrenyReceivedMessage"); }
        }

        public virtual string BodyText { get; set; }

        public virtual Action<InboxUISelectorData[]> ButtonAction { get; set; }

        public virtual string[] FacebookIDs { get; set; }

        public virtual InboxUISelectorData[] RequestData { get; set; }

        public virtual IEnumerable<InboxUISelectorData> Entries { get; set; }
        public virtual IEnumerable<string> Users { get; set; }

        #endregion
    }
}
