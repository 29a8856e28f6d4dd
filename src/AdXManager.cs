/*
 * Forwards app-launch, referral, device-ID and event calls to a static Java class through Unity's
 * Android JNI bridge. The public wrappers for launch, sale and custom events return early on any
 * platform other than Android. GetReferral and GetDeviceID call the bridge with no platform check.
 * IsFirstInstall never reaches Java and returns -1 from its private stub. Each private helper
 * builds a fresh AndroidJavaClass on every call, so nothing is cached between calls.
 */
using UnityEngine;

static class AdXManager {

    static string _adxGetReferral() {
        AndroidJavaClass adxManager = new AndroidJavaClass("com.zensarex.mrandroidbridge.AdXManager");
        return adxManager.CallStatic<string>("GetReferral");
    }

    static int _adxIsFirstInstall() {
        return -1;
    }

    static void _sendCustomEvent(string eventName, string eventData) {
        AndroidJavaClass adxManager = new AndroidJavaClass("com.zensarex.mrandroidbridge.AdXManager");
        adxManager.CallStatic("SendCustomEvent", eventName, eventData);
    }

    static void _sendSaleEvent(string eventName, string eventData, string currency) {
        AndroidJavaClass adxManager = new AndroidJavaClass("com.zensarex.mrandroidbridge.AdXManager");
        adxManager.CallStatic("SendSaleEvent", eventName, eventData, currency);
    }

    static void _appLaunched(bool firstLaunch) {
        AndroidJavaClass adxManager = new AndroidJavaClass("com.zensarex.mrandroidbridge.AdXManager");
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        // The Java side is handed the application context, reached through UnityPlayer's current
        // activity, rather than the activity itself.
        AndroidJavaObject unityActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject context = unityActivity.Call<AndroidJavaObject>("getApplicationContext");
        adxManager.CallStatic("AppLaunched", context, firstLaunch);
    }

    static string _getDeviceID() {
        AndroidJavaClass adxManager = new AndroidJavaClass("com.zensarex.mrandroidbridge.AdXManager");
        return adxManager.CallStatic<string>("GetDeviceID");
    }

    /// <summary>
    /// firstLaunch is passed straight through to the Java AppLaunched call along with the context.
    /// </summary>
    public static void AppLaunched(bool firstLaunch) {
        if (Application.platform != RuntimePlatform.Android) return;
        _appLaunched(firstLaunch);
    }

    public static int IsFirstInstall() {
        return _adxIsFirstInstall();
    }

    public static string GetReferral() {
        return _adxGetReferral();
    }

    public static void SendSaleEvent(float price, string currency) {
        if (Application.platform != RuntimePlatform.Android) return;
        // The event name is fixed to "Sale", and the price becomes text with two decimals, so 4.5
        // is sent as "4.50". string.Format uses the current culture here, so the decimal separator
        // follows the device locale.
        _sendSaleEvent("Sale", string.Format("{0:0.00}", price), currency);
    }

    /// <summary>
    /// eventData defaults to an empty string when the caller gives only a name.
    /// </summary>
    public static void SendCustomEvent(string eventName, string eventData = "") {
        if (Application.platform != RuntimePlatform.Android) return;
        _sendCustomEvent(eventName, eventData);
    }

    public static string GetDeviceID() {
        return _getDeviceID();
    }
}
