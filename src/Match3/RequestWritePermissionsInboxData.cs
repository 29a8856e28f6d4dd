/*
 * Describes the write-permissions inbox category: a fixed icon, localisation key, sound, name
 * string and REQUEST_WRITE_PERMISSIONS type. It also has settable slots that an inbox view fills
 * in, such as the button handler, request array, body text and IDs. The interface members other
 * than Priority are virtual, so a subclass can replace them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Match3
{
    public class RequestWritePermissionsInboxData : IMessageInboxData
    {
        #region Properties

        public string IconSpriteName
        {
            get { return "WritePermissions"; }
        }

        public string MessageLocalKey
        {
            get { return "MAILBOX_REQUEST_WRITE_PERMISSIONS_TEXT"; }
        }

        public SoundManager.SoundType Sound
        {
            get { return SoundManager.SoundType.ADD_JELLYBEANS; }
        }

        #endregion

        #region IMessageInboxData implementation

        public virtual string BodyText { get; set; }

        public string Priority
        {
            // string.Format with no placeholders returns this text unchanged; the views assign it
            // to their GameObject's name.
            get { return string.Format("1-RequestWritePermissions"); }
        }

        /// <summary>
        /// True makes MessageInboxMultipleEntriesView.AcceptAllRequests pass every request in the
        /// batch to RequestAccepted, not only the first of each sender and type.
        /// </summary>
        public virtual bool FinaliseAcceptOnAttempt
        {
            get { return true; }
        }

        public virtual FacebookUtils.RequestType RequestType
        {
            get { return FacebookUtils.RequestType.REQUEST_WRITE_PERMISSIONS; }
        }

        public virtual Action<InboxUISelectorData[]> ButtonAction { get; set; }

        public virtual string[] FacebookIDs { get; set; }

        public virtual InboxUISelectorData[] RequestData { get; set; }

        public virtual IEnumerable<InboxUISelectorData> Entries { get; set; }

        public virtual IEnumerable<string> Users { get; set; }

        #endregion
    }
}
