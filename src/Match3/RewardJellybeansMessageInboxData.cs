/*
 * Describes the jellybean-reward inbox category with a fixed icon, localisation key, sound,
 * priority name and REWARD_JELLYBEANS type. Its settable members carry the per-display state a
 * view writes: the button handler, body text, sender IDs and request array. Entries supplies the
 * raw items to show.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace Match3
{
    public class RewardJellybeansMessageInboxData : IMessageInboxData
    {
        #region Properties

        public string IconSpriteName
        {
            get { return "Portrait/Jellybean"; }
        }

        public string MessageLocalKey
        {
            get { return "MAILBOX_REWARD_JELLYBEANS_BODY_TEXT"; }
        }

        #endregion

        public SoundManager.SoundType Sound
        {
            get { return SoundManager.SoundType.ADD_JELLYBEANS; }
        }


        /// <summary>
        /// True, so the multiple-entries view finalises each accepted request through
        /// MessageInboxManager.RequestAccepted.
        /// </summary>
        public virtual bool FinaliseAcceptOnAttempt
        {
            get { return true; }
        }

        #region IMessageInboxData implementation

        public string Priority
        {
            // No placeholders, so the format call yields the literal, which is used as the view
            // object's name.
            get { return string.Format( "1-RewardJellybeansMessage");  }
        }

        public virtual string BodyText { get; set; }

        public virtual Action<InboxUISelectorData[]> ButtonAction { get; set; }

        public virtual string[] FacebookIDs { get; set; }

        public virtual InboxUISelectorData[] RequestData { get; set; }

        public virtual IEnumerable<InboxUISelectorData> Entries { get; set; }
        public virtual FacebookUtils.RequestType RequestType
        {
            get { return FacebookUtils.RequestType.REWARD_JELLYBEANS; }
        }
        public virtual IEnumerable<string> Users { get; set; }

        #endregion
    }
}
