// Stand-in for the Prime31 Etcetera plugin (plugin not available here): a device with no push service and no web view.
using System;
using UnityEngine;

[Flags]
public enum P31RemoteNotificationType {
    None = 0,
    Badge = 1,
    Sound = 2,
    Alert = 4
}

public static class EtceteraAndroid {
    public static void showWebView(string url) {
        Debug.Log("[Etcetera stand-in] showWebView " + url + " (no web view here)");
    }
}

public static class EtceteraBinding {
    public static void setBadgeCount(int badgeCount) {
        Debug.Log("[Etcetera stand-in] setBadgeCount " + badgeCount);
    }

    /// <summary>No push service here: registration fails (on a later frame).</summary>
    public static void registerForRemoteNotifcations(P31RemoteNotificationType types) {
        Debug.Log("[Etcetera stand-in] registerForRemoteNotifcations " + types + ": no push service on this device");
        SdkCallbacks.Post(() => EtceteraManager.RaiseRemoteRegistrationFailed("push notifications are not available on this device"));
    }
}

public static class EtceteraManager {
    public static event Action<string> remoteRegistrationSucceededEvent;
    public static event Action<string> remoteRegistrationFailedEvent;

    internal static void RaiseRemoteRegistrationFailed(string error) {
        if (remoteRegistrationFailedEvent != null) {
            remoteRegistrationFailedEvent(error);
        }
    }
}
