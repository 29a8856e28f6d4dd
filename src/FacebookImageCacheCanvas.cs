/*
 * Loads Facebook profile pictures straight from their URL, with no disk cache. LoadImage starts
 * the FetchImage coroutine. The coroutine waits for the WWW request, then passes
 * MarkCurrentLoadComplete the texture, or null when the request reports an error. The explicit
 * IImageCache members forward to the base class methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FacebookImageCacheCanvas : FacebookImageCache, IImageCache
{
    public FacebookImageCacheCanvas()
    {
        _loadingQueue = new Dictionary<string, List<Action<Texture2D>>>();
    }

    protected override void LoadImage(string userId, string imageUrl)
    {
        StartCoroutine(FetchImage(userId, imageUrl, FetchImageLocation.INTERNET));
    }

    protected override IEnumerator FetchImage(string userID, string url, FetchImageLocation fetchImageLocation)
    {
        var imageRequest = new WWW(url);
        yield return imageRequest;

        Texture2D texture = null;
        // The texture stays null on error, but MarkCurrentLoadComplete still runs so the load for
        // this user is closed out.
        if (imageRequest.error == null)
        {
            texture = imageRequest.textureNonReadable;
        }

        MarkCurrentLoadComplete(userID, texture);
    }

    void IImageCache.LoadUserProfilePicture(string userID, Action<Texture2D> loadedAction)
    {
        LoadUserProfilePicture(userID, loadedAction);
    }

    void IImageCache.StopCaringAboutImage(string userID, Action<Texture2D> loadedAction)
    {
        StopCaringAboutImage(userID, loadedAction);
    }
}
