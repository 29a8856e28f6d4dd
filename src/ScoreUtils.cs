/*
 * Holds Score records and the backend calls for level leaderboards. RequestHighScoresForLevel
 * sends the friend IDs cached in DataCacheManager to the match-3 server. It turns the reply's
 * "friends" array into Score objects, sorts them highest first with CompareScores, caches them
 * back into DataCacheManager and hands them to the caller. GetOfflineLeaderboard later reads that
 * cache. PostStagesToBackend uploads stage results through the queued request path rather than the
 * instant one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SchizoWeb;
using UnityEngine;

public class Score
{
	public string FacebookID { get; private set; }
	public int Value { get; private set; }

	public Score()
	{
	}

	public Score(string facebookID, int value)
	{
		FacebookID = facebookID;
		Value = value;
	}

	/// <summary>
	/// The dictionary must hold "facebookId" and "score" keys. A missing key throws
	/// KeyNotFoundException, and a non-integer score throws FormatException, while
	/// {"facebookId":"42","score":"1500"} yields Score("42", 1500).
	/// </summary>
	public Score(IDictionary<string, string> deserializedJSON) : this(deserializedJSON["facebookId"], Int32.Parse(deserializedJSON["score"]))
	{
	}

	public override string ToString()
	{
		return string.Format("Score: FacebookID:{0}, Value:{1}", FacebookID, Value);
	}
}

public class ScoreUtils
{
	#region retrieve
	public static void RequestHighScoresForLevel(
		string levelId, 
		Action<List<Score>> completeCallback,
		Action<ServiceReturnError> failedCallback)
	{
		// The request body is {"friends": [ids]}, with one ID per cached friend. Select is lazy,
		// so the IDs are read from FriendData when the body is enumerated, not here.
		var fbIDs = new Dictionary<string, IEnumerable<string>>
		{
			{ "friends", SingletonBehaviour<DataCacheManager>.Instance.FriendData.Select(friend => friend.Value.UserID.ToString()) }
		};
		
		JsonServiceRequest request = new JsonServiceRequest(
			SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL(),
			BackendRequestUtil.BuildRequestString(BackendRequestUtil.RequestType.Level, levelId),
			HttpMethod.POST,
			true,
			ServicesConfig.ApplicationName);
		request.SuccessCallback = (obj) => {
			IDictionary<string, object> jsonData = (IDictionary<string, object>) obj;
			// A null reply gives the caller an empty list and leaves the cached leaderboard
			// untouched.
			if(jsonData != null) {
				List<object> friendScores = (List<object>)jsonData["friends"];
				var scoreList = new List<Score>(friendScores.Count);
				foreach(IDictionary<string, object> score in friendScores) {
					// Every value is turned into a string so the Score dictionary constructor can
					// parse it.
					var deserializedJSON = score.ToDictionary(pair => pair.Key, pair => pair.Value.ToString());
					var convertedScore = new Score(deserializedJSON);
					scoreList.Add(convertedScore);
				}
				// Scores 300, 900 and 500 come out as 900, 500, 300.
				scoreList.Sort(ScoreUtils.CompareScores);
				SingletonBehaviour<DataCacheManager>.Instance.UpdateScoresForLevel(levelId, scoreList);
				completeCallback(scoreList);
			} else {
				completeCallback(new List<Score>());
			}
		};
		// Only the error reaches the caller, and the response body is dropped.
		request.FailureCallback = (error, response) => {
			failedCallback(error);
		};
		request.SerializableDataObject = fbIDs;
		request.ContentType = BackendRequestUtil.BuildContentTypeString("vnd.zensarex.match3.stage.friends.v1");
		request.AcceptType = BackendRequestUtil.BuildContentTypeString("vnd.zensarex.match3.stage.friends.v1");
		SingletonBehaviour<BackendServices>.Instance.InstantBackendRequest(request);
	}

	/// <summary>
	/// A higher value returns -1, so higher scores sort first. Ties return 0, and List.Sort is
	/// unstable, so tied scores can come back in any order.
	/// </summary>
	public static int CompareScores(Score scoreA, Score scoreB)
	{
		if(scoreA.Value > scoreB.Value) {
			return -1;
		} else if(scoreA.Value < scoreB.Value) {
			return 1;
		} else {
			return 0;
		}
	}
	#endregion
	
	#region send
	public static void PostStagesToBackend(Dictionary<string, Stage> stages)
	{
		// Only the dictionary's values are sent, and its keys are dropped.
		List<Dictionary<string, object>> levels = stages.Select(e => e.Value.ConvertToJsonFormat()).ToList();
		var data = new Dictionary<string, object>();
		data["stages"] = levels;
		
		ServiceRequest request = new ServiceRequest(
			SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL(),
			BackendRequestUtil.BuildRequestString(BackendRequestUtil.RequestType.Levels),
			HttpMethod.POST,
			true,
			ServicesConfig.ApplicationName);
		request.ContentType = BackendRequestUtil.BuildContentTypeString("vnd.zensarex.match3.stages.v1");
		request.SerializableDataObject = data;

		// The request is queued rather than sent instantly, and no callbacks are set.
		SingletonBehaviour<BackendServices>.Instance.QueuedBackendRequest(request);
	}
	#endregion
	
	#region cache
	public static List<Score> GetOfflineLeaderboard(string levelId)
	{
		// This returns null when no leaderboard is cached or when the level has no entry.
		if(SingletonBehaviour<DataCacheManager>.Instance.Leaderboard != null
			&& SingletonBehaviour<DataCacheManager>.Instance.Leaderboard.ContainsKey(levelId)) {
			return SingletonBehaviour<DataCacheManager>.Instance.Leaderboard[levelId].Data;
		}
		
		return null;
	}
	#endregion
}
