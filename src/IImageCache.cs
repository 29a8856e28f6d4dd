using System;
using UnityEngine;

/// <summary>
/// Loads Facebook profile pictures by user id. The callback runs once the picture is there (with
/// null when it could not be loaded); StopCaringAboutImage drops a callback still waiting.
/// </summary>
public interface IImageCache
{
	void LoadUserProfilePicture(string userID, Action<Texture2D> loaded);
	void StopCaringAboutImage(string userID, Action<Texture2D> loaded);
}
