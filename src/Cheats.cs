using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Debug switches and developer actions. The switches are off unless set from the debug console
/// or by a test.
/// </summary>
public static class Cheats
{
	/// <summary>
	/// Stops the offline caches of friends, progress and leaderboards from being written.
	/// </summary>
	public static bool DisableOfflineDataCache { get; set; }

	/// <summary>
	/// Skips the friends and app-request steps of the Facebook sync.
	/// </summary>
	public static bool DisableFacebookRequests { get; set; }

	/// <summary>
	/// Shows and awards a level's moshling reward even when it was won before.
	/// </summary>
	public static bool AlwaysShowMoshlingReward { get; set; }

	/// <summary>
	/// Asks the game server to forget the signed-in player's save, map progress and scores.
	/// onComplete runs once the server has answered (whatever the answer) or at once when nobody is
	/// signed in.
	/// </summary>
	public static void ResetServerProgress(Action onComplete)
	{
		if (SingletonBehaviour<LoginManager>.Instance == null || !SingletonBehaviour<LoginManager>.Instance.IsLoggedIn ||
			SingletonBehaviour<BackendServices>.Instance == null)
		{
			Debug.LogWarning("Cheats.ResetServerProgress: not signed in, nothing to reset on the server.");
			onComplete();
			return;
		}

		var request = new ServiceRequest(SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL(),
			BackendRequestUtil.BuildRequestString(BackendRequestUtil.RequestType.ResetUser),
			HttpMethod.POST, false, ServicesConfig.ApplicationName);
		request.SuccessCallback = (obj) => { onComplete(); };
		request.FailureCallback = (error, response) =>
		{
			Debug.LogError("Cheats.ResetServerProgress failed: " + error);
			onComplete();
		};
		SingletonBehaviour<BackendServices>.Instance.InstantBackendRequest(request);
	}

	/// <summary>
	/// Completes every main-path level up to and including levelId with one star (levels already
	/// better keep their result) and makes the main-path level after it the next one to play.
	/// </summary>
	public static void SetFurthestLevelOneStar(string levelId)
	{
		LevelOrder order = LevelOrder.Instance;
		if (!order.IsValidLevelId(levelId))
		{
			Debug.LogError("Cheats.SetFurthestLevelOneStar: unknown level " + levelId);
			return;
		}

		int furthest = order.GetIndex(levelId);
		foreach (LevelOrder.LevelData level in order._Levels.Values.Where(l => l._IsMainPath && l._Index <= furthest).ToList())
		{
			SingletonBehaviour<PlayerData>.Instance.RegisterNewScore(new Stage(level._LevelID, 1, 1), false);
		}

		string next = order.GetNextLevelID(levelId);
		while (order.IsValidLevelId(next) && !order.IsMainPath(next))
		{
			next = order.GetNextLevelID(next);
		}
		if (!string.IsNullOrEmpty(next))
		{
			SingletonBehaviour<MapProgressController>.Instance.NewLastUncompletedLevelID(next);
		}
		SingletonBehaviour<SaveManager>.Instance.Commit();
	}
}
