/*
 * Keeps a saved timestamp for the next automatic invite-friends prompt, registered on all
 * platforms, and offers it as a plain DateTime or as its saveable wrapper; Awake reports the
 * singleton ready straight away.
 */
using System;
using Saving;
using UnityEngine;

public class InviteFriendsManager : DependableSingleton<InviteFriendsManager>, IRegistersSaveSlots {
    private const string NEXT_INVITE_FRIEND_AUTO_SHOW = "PlayerData.NextInviteFriendsAutoShow";
    private static DateTimeSaveable _nextInviteFriendsAutoShow;

    protected override void Awake() {
        base.Awake();

        Ready();
    }

    /// <summary>
    /// Must run before either property is read, since both read the static slot this sets. A new
    /// save defaults to the time of registration.
    /// </summary>
    public static void RegisterSaveSlots() {
        _nextInviteFriendsAutoShow = SingletonBehaviour<SaveManager>.Instance.Save.RegisterBlobAllPlatforms( NEXT_INVITE_FRIEND_AUTO_SHOW, new DateTimeSaveable( System.DateTime.Now ) );
    }

    public System.DateTime NextInviteFriendsAutoShow { get { return _nextInviteFriendsAutoShow.Value; } }

    public DateTimeSaveable NextInviteFriendsAutoShowTime { get { return _nextInviteFriendsAutoShow; } }
}
