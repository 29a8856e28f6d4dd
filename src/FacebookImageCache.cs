using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the profile-picture caches. Callers waiting for the same user share one load; each gets
/// the texture (or null when it could not be loaded) once that load completes. The picture's URL is
/// the one the Graph API gave for that user with its profile (the "picture" field of the player's
/// own data or of a friend's data); a user without one gets null.
/// </summary>
public abstract class FacebookImageCache : MonoBehaviour
{
	protected Dictionary<string, List<Action<Texture2D>>> _loadingQueue;

	protected abstract void LoadImage(string userId, string imageUrl);

	protected abstract IEnumerator FetchImage(string userID, string url, FetchImageLocation where);

	public void LoadUserProfilePicture(string userID, Action<Texture2D> loaded)
	{
		List<Action<Texture2D>> waiting;
		if (_loadingQueue.TryGetValue(userID, out waiting))
		{
			// A load for this user is already running; this callback rides along.
			waiting.Add(loaded);
			return;
		}

		_loadingQueue[userID] = new List<Action<Texture2D>> { loaded };

		string url = ProfilePictureUrl(userID);
		if (string.IsNullOrEmpty(url))
		{
			MarkCurrentLoadComplete(userID, null);
			return;
		}
		LoadImage(userID, url);
	}

	public void StopCaringAboutImage(string userID, Action<Texture2D> loaded)
	{
		List<Action<Texture2D>> waiting;
		// A lookup that never got a user (a token without a Facebook ID) waits for nothing.
		if (userID != null && _loadingQueue.TryGetValue(userID, out waiting))
		{
			waiting.Remove(loaded);
		}
	}

	/// <summary>
	/// Hands the texture (null on error) to everyone still waiting for this user and ends the load.
	/// </summary>
	protected void MarkCurrentLoadComplete(string userID, Texture2D tex)
	{
		List<Action<Texture2D>> waiting;
		if (!_loadingQueue.TryGetValue(userID, out waiting))
		{
			return;
		}
		_loadingQueue.Remove(userID);
		foreach (Action<Texture2D> action in waiting)
		{
			if (action != null)
			{
				action(tex);
			}
		}
	}

	private static string ProfilePictureUrl(string userID)
	{
		PlayerData player = SingletonBehaviour<PlayerData>.Instance;
		if (player != null && player.FacebookUserId == userID && !string.IsNullOrEmpty(player.ProfilePictureUrl))
		{
			return player.ProfilePictureUrl;
		}

		DataCacheManager cache = SingletonBehaviour<DataCacheManager>.Instance;
		FacebookUserData friend;
		if (cache != null && cache.FriendData != null && cache.FriendData.TryGetValue(userID, out friend))
		{
			return friend.ProfilePictureURL;
		}
		return null;
	}
}
