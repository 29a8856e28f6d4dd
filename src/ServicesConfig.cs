using System;
using UnityEngine;

/// <summary>
/// Where the backend lives. The game server and the identity server URLs both come from the
/// environment variable GAME_SERVER_URL (set by whoever runs the game, e.g. the player pointing at
/// its server stand-in), always ending with "/". Without it no server is reachable and every
/// request fails as offline.
/// </summary>
public class ServicesConfig : SelfInstantiatingSingleton<ServicesConfig>, ISelfInstantiatingSingleton
{
	public enum GameEnvironment
	{
		Integration,
		Staging,
		Production
	}

	/// <summary>
	/// The application name handed to every request (the servers' name for this game).
	/// </summary>
	public const string ApplicationName = "match3";

	public const string ServerUrlVariable = "GAME_SERVER_URL";
	public const string TaggingAccessTokenVariable = "GAME_TAGGING_ACCESS_TOKEN";

	// A closed loopback port: with no server configured, requests fail at once as offline.
	private const string NoServerUrl = "http://127.0.0.1:9/";

	public GameEnvironment Environment { get; private set; }

	public void OnAwake()
	{
		Environment = GameEnvironment.Production;
		if (string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable(ServerUrlVariable)))
		{
			Debug.LogWarning("ServicesConfig: " + ServerUrlVariable + " is not set; the game runs without a server.");
		}
	}

	public void OnDestroy()
	{
	}

	/// <summary>
	/// The environment only names which deployment the web build came from; the URLs stay those of
	/// the setting.
	/// </summary>
	public void SetServiceEnvironment(GameEnvironment environment)
	{
		Environment = environment;
	}

	public string GetMatch3ServerURL()
	{
		return ServerUrl();
	}

	public string GetIdentityServerURL()
	{
		return ServerUrl();
	}

	public string GetAssetBundleURL()
	{
		return ServerUrl() + "assetbundles/";
	}

	public string GetTaggingAccessToken()
	{
		return System.Environment.GetEnvironmentVariable(TaggingAccessTokenVariable) ?? string.Empty;
	}

	/// <summary>
	/// No request is answered with made-up data here: every one goes to the server.
	/// </summary>
	public bool ShouldUseSpoofDataForURI(string relativeUri)
	{
		return false;
	}

	private static string ServerUrl()
	{
		string url = System.Environment.GetEnvironmentVariable(ServerUrlVariable);
		if (string.IsNullOrEmpty(url))
		{
			return NoServerUrl;
		}
		return url.EndsWith("/") ? url : url + "/";
	}
}
