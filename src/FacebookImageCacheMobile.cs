using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The image cache for the iPhone. This cache handles the loading/saving of images to/from the hard drive, as well
/// as from the Internet.
/// </summary>
public class FacebookImageCacheMobile : FacebookImageCache, IImageCache
{
    /// <summary>
    /// The cache folder is created up front so WriteResponseToFile never writes into a missing
    /// directory.
    /// </summary>
    public FacebookImageCacheMobile()
    {
        _loadingQueue = new Dictionary<string, List<Action<Texture2D>>>();

        if (!FileSystemUtils.DirectoryExists(FolderForImages))
        {
            FileSystemUtils.CreateDirectory(FolderForImages);
        }
    }

    private string FolderForImages
    {
        get { return string.Format("{0}/facebook_image_cache", Application.persistentDataPath); }
    }

    /// <summary>
    /// This method is used to provide the path to the target file to be loaded or written to.
    /// The file name will be the person's user ID. Images are only differentiated by user ID.
    /// </summary>
    /// <param name="userData">The data for the user.</param>
    /// <returns>The path to the file.</returns>
    private string GetLocalImagePathForUser(string userData)
    {
        // The file is always named .jpg whatever the downloaded format, so one user maps to
        // exactly one cached file.
        return string.Format("{0}/{1}.jpg", FolderForImages, userData);
    }

    /// <summary>
    /// Write the response to the cache on the file system.
    /// </summary>
    /// <param name="userID">The user to cache the response for.</param>
    /// <param name="response">The response data to cache.</param>
    private void WriteResponseToFile(string userID, WWW response)
    {
        FileSystemUtils.WriteAllBytes(GetLocalImagePathForUser(userID), response.bytes);
    }

    protected override IEnumerator FetchImage(string userID, string url, FetchImageLocation fetchImageLocation)
    {
        var imageRequest = new WWW(url);
        yield return imageRequest;

        Texture2D texture = null;
        if (imageRequest.error == null)
        {
            // Only Internet downloads are written; re-writing a file just read from disk would be
            // a needless copy.
            if (fetchImageLocation == FetchImageLocation.INTERNET) //don't write loaded local files to file system
            {
                WriteResponseToFile(userID, imageRequest);
            }

            // Load the texture.
            texture = imageRequest.textureNonReadable;
        }

        MarkCurrentLoadComplete(userID, texture);
    }

    protected override void LoadImage(string userId, string url)
    {
        var imagePath = GetLocalImagePathForUser(userId);
        // The path always ends in .jpg, so as written this check never rejects and the null path
        // is not reached.
        if (!FileAtPathIsCompatible(imagePath)) //only support jpg and png files, not gif
        {
            MarkCurrentLoadComplete(userId, null);
            return;
        }

        // A cached file wins over the URL, so a changed profile picture is not fetched again while
        // the old file exists.
        if (File.Exists(imagePath))
        {
            url = string.Format("file://{0}", imagePath);
            StartCoroutine(FetchImage(userId, url, FetchImageLocation.LOCAL));
        }
        else
        {
            StartCoroutine(FetchImage(userId, url, FetchImageLocation.INTERNET));
        }
    }

    private bool FileAtPathIsCompatible(string path)
    {
        return !path.EndsWith(".gif");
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
