/*
 * Posts Open Graph stories to Facebook for game events. Each public method builds an object key
 * from a fixed prefix plus its argument and looks up that key's Open Graph ID through
 * LoginManager. When the ID is empty it returns without posting. Otherwise it stores the ID under
 * the action's property name and passes the story path and parameters to PublishOpenGraphStory,
 * which calls FB.API only when the player is logged in. The Explicit variants also add an
 * explicit-share flag and the player's message.
 */
using System;
using System.Collections.Generic;
using Facebook;


/// <summary>
/// A set of helper methods which post story to open graph
/// </summary>
public static class OpenGraphUtils {
	
	public static void PublishRescueMoshlingStory(string moshlingAssetName) {
		// The asset name is lowercased, so "Foo" becomes "moshling_foo", and a null name throws
		// before any lookup.
		string objectURL = "moshling_" + moshlingAssetName.ToLower();
		string objectID = LoginManager.Instance.OpenGraph.GetOpenGraphID(objectURL);
		// Only the empty string stops the post, so a null ID continues to the API call.
		if (objectID == string.Empty) {
			return;
		}
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("moshling", objectID);
		PublishOpenGraphStory("me/moshlingrescue:rescue", objectURL, parameters);
	}

    public static void PublishBeatBossStory()
    {
		// This key is fixed, so every call publishes the same boss object.
		string objectURL = "boss_boss";
		string objectID = LoginManager.Instance.OpenGraph.GetOpenGraphID(objectURL);
		if (objectID == string.Empty) {
			return;
		}
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("boss", objectID);
		PublishOpenGraphStory("me/moshlingrescue:school", objectURL, parameters);
    }
	
	public static void PublishEarnBadgeStory(string badge) {
		// The badge argument is used as given, without lowercasing, so its case must match the
		// registered key.
		string objectURL = "badge_" + badge;
		string objectID = LoginManager.Instance.OpenGraph.GetOpenGraphID(objectURL);
		if (objectID == string.Empty) {
			return;
		}
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("badge", objectID);
		PublishOpenGraphStory("me/moshlingrescue:earn", objectURL, parameters);
	}

	public static void PublishExplorePathStory()
	{
		// The key is fixed, and the story uses the same conquer action as the world story but a
		// different property name.
		string objectURL = "bonus_path_bonus_path";
		string objectID = LoginManager.Instance.OpenGraph.GetOpenGraphID(objectURL);
		if (objectID == string.Empty) {
			return;
		}
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("bonus_path", objectID);
		PublishOpenGraphStory("me/moshlingrescue:conquer", objectURL, parameters);
	}

	public static void PublishConquerWorldStory(string world) {
		// A world argument of "2" gives the key "world_2".
		string objectURL = "world_" + world;
		string objectID = LoginManager.Instance.OpenGraph.GetOpenGraphID(objectURL);
		if (objectID == string.Empty) {
			return;
		}
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("world", objectID);
		PublishOpenGraphStory("me/moshlingrescue:conquer", objectURL, parameters);
	}

	public static void PublishCompleteLevelStory(string levelID) {
		// A level ID of "3-3" gives the key "level_3-3".
		string objectURL = "level_" + levelID;
		string objectID = LoginManager.Instance.OpenGraph.GetOpenGraphID(objectURL);
		if (objectID == string.Empty) {
			return;
		}
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("level", objectID);
		PublishOpenGraphStory("me/moshlingrescue:complete", objectURL, parameters);
	}

	public static void ExplicitPublishConquerWorldStory(string text, string world) {
		string objectURL = "world_" + world;
		string objectID = LoginManager.Instance.OpenGraph.GetOpenGraphID(objectURL);
		if (objectID == string.Empty) {
			return;
		}
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("world", objectID);
		// The "fb:explicitly_shared" flag marks the story as shared on purpose by the player, and
		// "message" carries the player's own text.
		parameters.Add ("fb:explicitly_shared", "true");
		parameters.Add("message", text);
		PublishOpenGraphStory("me/moshlingrescue:conquer", objectURL, parameters);
	}

	public static void ExplicitPublishRescueMoshlingStory(string text, string moshlingAssetName) {
		// Key building and lookup match PublishRescueMoshlingStory, so the same lowercasing and
		// empty-ID rules apply.
		string objectURL = "moshling_" + moshlingAssetName.ToLower();
		string objectID = LoginManager.Instance.OpenGraph.GetOpenGraphID(objectURL);
		if (objectID == string.Empty) {
			return;
		}
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("moshling", objectID);
		parameters.Add ("fb:explicitly_shared", "true");
		parameters.Add("message", text);
		PublishOpenGraphStory("me/moshlingrescue:rescue", objectURL, parameters);
	}
	
	/// <summary>
	/// The request is a POST to the Graph API path with the parameters as form fields. The callback
	/// discards the result, so callers never learn whether the post succeeded.
	/// </summary>
	private static void PublishOpenGraphStory(string storyURL, string objectID, Dictionary<string, string> parameters = null) {
		if(!FB.IsLoggedIn) { //bail if not logged in
			return;
		}
		//make api call
		FB.API(storyURL, HttpMethod.POST, delegate(FBResult result) {
		}, parameters);
	}
	
}
