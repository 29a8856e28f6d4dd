using System;
using UnityEngine;

/// <summary>
/// The URL the game was launched with (on Android the data of the activity's intent, e.g. a
/// recording opened from a file manager), read once.
/// </summary>
public static class LaunchURLManager
{
    private static string _launchURL;

    private static string LaunchURL
    {
        get
        {
            if (_launchURL == null)
            {
                _launchURL = ReadLaunchURL() ?? string.Empty;
            }
            return _launchURL;
        }
    }

    public static bool LaunchURLWasProvided
    {
        get { return !string.IsNullOrEmpty(LaunchURL); }
    }

    /// <summary>
    /// The launch URL as a local path: a file:// prefix removed and escapes decoded.
    /// </summary>
    public static string LaunchURLAsFilePath
    {
        get
        {
            string url = LaunchURL;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                url = url.Substring("file://".Length);
            }
            return Uri.UnescapeDataString(url);
        }
    }

    private static string ReadLaunchURL()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return null;
        }
        using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity");
            if (activity == null)
            {
                return null;
            }
            AndroidJavaObject intent = activity.Call<AndroidJavaObject>("getIntent");
            return intent != null ? intent.Call<string>("getDataString") : null;
        }
    }
}
