/*
 * Registers the device for remote push notifications and sends the token to the backend. OnAwake
 * subscribes to the plugin's registration events and clears the app badge. Register asks for
 * alert, badge and sound notifications. A received token is sent with the device's unique
 * identifier in a PUT request, and a failed registration is only logged. Resuming the app clears
 * the badge again.
 */
using UnityEngine;
using System.Collections.Generic;

/**
	Manages push notifications.
*/
public class PushNotificationService : SelfInstantiatingSingleton<PushNotificationService>, ISelfInstantiatingSingleton
{
    private const string AndroidPushIdentifier = "vnd.zensarex.match3.user.device.registration.android.v1";
    private string _pushNotificationUrl = string.Empty;

    private string CachedFacebookID { get; set; }

    #region ISelfInstantiatingSingleton

    // Registers the callbacks to manage push notifications interaction.
    public void OnAwake()
    {
        RegisterCallbacks();
        EtceteraBinding.setBadgeCount(0);
    }

    /// <summary>
    /// Removes the handlers added in OnAwake, so the static events stop calling this instance once
    /// it is destroyed.
    /// </summary>
    public void OnDestroy()
    {
        UnRegisterCallbacks();
    }

    #endregion

    private void RegisterCallbacks()
    {
        EtceteraManager.remoteRegistrationSucceededEvent += RegisterRemoteForPushNotificationSuccess;
        EtceteraManager.remoteRegistrationFailedEvent += RegisterRemoteForPushNotificationFailed;
    }

    private void UnRegisterCallbacks()
    {
        EtceteraManager.remoteRegistrationSucceededEvent -= RegisterRemoteForPushNotificationSuccess;
        EtceteraManager.remoteRegistrationFailedEvent -= RegisterRemoteForPushNotificationFailed;
    }

    public void Register()
    {
        EtceteraBinding.registerForRemoteNotifcations(P31RemoteNotificationType.Alert | P31RemoteNotificationType.Badge | P31RemoteNotificationType.Sound);
    }

    // Token received (save to server).
    private void RegisterRemoteForPushNotificationSuccess(string token)
    {
        Dictionary<string, object> dataObject = new Dictionary<string, object>();
        dataObject["deviceID"] = SystemInfo.deviceUniqueIdentifier;
        dataObject["deviceToken"] = token;


        // The content type is always built from the Android identifier constant, whichever
        // platform the token came from.
        _pushNotificationUrl = AndroidPushIdentifier;

        var request = new JsonServiceRequest(
            SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL(),
            BackendRequestUtil.BuildRequestString(BackendRequestUtil.RequestType.PushNotification),
            HttpMethod.PUT,
            true,
            ServicesConfig.ApplicationName);
        request.RequiresLogin = false;
        request.ContentType = BackendRequestUtil.BuildContentTypeString(_pushNotificationUrl);

        request.SuccessCallback = (data) =>
            {
                Debug.Log("Registered successfully for push notifications", Debug.Color.lime);
            };

        request.FailureCallback = (error, response) =>
            {
                Debug.LogError("Failed to register device for push notifications");
            };

        // The body is a JSON object with deviceID and deviceToken keys, serialised with MiniJSON.
        request.SerializableDataObject = MiniJSON.Json.Serialize(dataObject);

        // Add the request to the queue and make the web request
        SingletonBehaviour<BackendServices>.Instance.InstantBackendRequest(request);
    }

    // Token retrieval failed.
    private void RegisterRemoteForPushNotificationFailed(string fail)
    {
        Debug.LogError("Failed RegisterRemoteForPushNotificationFailed : " + fail);
    }

    /// <summary>
    /// Unity passes paused as false when the app returns to the foreground, and the badge is reset
    /// then.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if (paused == false)
        {
            EtceteraBinding.setBadgeCount(0);
        }
    }
}
