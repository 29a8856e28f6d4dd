using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Makes sure the Android expansion (OBB) data is there before the bootstrap goes on. This build
/// ships the data unpacked under streamingAssetsPath, so there is nothing to fetch: it checks the
/// folder and calls back.
/// </summary>
public class DownloadOBBIfNeeded : MonoBehaviour
{
    public void Download(Action onComplete)
    {
        if (!Directory.Exists(Application.streamingAssetsPath))
        {
            Debug.LogError("Expansion data not found at " + Application.streamingAssetsPath + " and no expansion download service is available.");
        }
        onComplete();
    }
}
