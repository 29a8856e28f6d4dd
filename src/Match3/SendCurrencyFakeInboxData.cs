/*
 * Describes the fake currency-gift category with a fixed icon, localisation key, sound, priority
 * name and FAKE_GIFT_CURRENCY type. The settable, virtual slots hold the body text, button
 * handler, IDs, requests and entries that a view fills in when showing it.
 */
using System;
using System.Collections.Generic;

namespace Match3
{
    public class SendCurrencyFakeInboxData : IMessageInboxData
    {
        #region IMessageInboxData implementation

        public string IconSpriteName
        {
            get { return "Icon_Bean"; }
        }

        public bool FinaliseAcceptOnAttempt
        {
            get { return false; }
        }

        /// <summary>
        /// MessageInboxMultipleEntriesView wires AcceptAllFakeRequests for this type, so requests
        /// only reach FakeRequestAccepted and FinaliseAcceptOnAttempt is not consulted there.
        /// </summary>
        public FacebookUtils.RequestType RequestType
        {
            get { return FacebookUtils.RequestType.FAKE_GIFT_CURRENCY; }
        }

        public string MessageLocalKey
        {
            get { return "MAILBOX_CURRENCY_BODY_ASKED_FAKE"; }
        }

        public SoundManager.SoundType Sound
        {
            get { return SoundManager.SoundType.ADD_JELLYBEANS; }
        }

        public string Priority
        {
            get { return string.Format("2-SendCurrencyFake"); }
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
