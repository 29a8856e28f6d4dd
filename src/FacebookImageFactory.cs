/*
 * Builds the shared image cache: a GameObject kept across scene loads that carries the mobile
 * cache component.
 */
using UnityEngine;

public class FacebookImageFactory
{
    public static IImageCache NewCache()
    {
        GameObject loginManagerGameObject = new GameObject("ImageCache");

        GameObject.DontDestroyOnLoad(loginManagerGameObject);
        return loginManagerGameObject.AddComponent<FacebookImageCacheMobile>();
    }
}
