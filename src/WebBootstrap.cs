/*
 * Sets up the web player start-up. It picks the Facebook app and services environment from the
 * address the player was served from, and it requires a Facebook login before loading the first
 * map area. Steps queued in StartPlatformSpecificBootstrapSequence run in order through
 * ProcessNextAction. No version check or main-menu route is queued; a failed login runs
 * LoginFailedCanvas instead of advancing. Once player data has loaded, the loading text is
 * re-applied in the player's own language.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Match3;
using P31;
using P31.DMS;
using Facebook;

public class WebBootstrap : BaseBootstrap
{
	#region Facebook Hackery

	/// <summary>
	/// Pairs the app index passed to FBSettings.SetAppIndex with the services environment to
	/// select.
	/// </summary>
	private struct EnvironmentSettings
	{
		public int FacebookEnvironmentId;
		public ServicesConfig.GameEnvironment GameEnvironment;
	}

	/// <summary>
	/// Keyed by address prefix. No key is a prefix of another, so at most one key can match a given
	/// address and enumeration order does not affect InferFacebookAppIdFromURL. The first entry
	/// sets no FacebookEnvironmentId, so it uses app index 0.
	/// </summary>
	private Dictionary<string,EnvironmentSettings> _facebookEnvironments = new Dictionary<string,EnvironmentSettings>
	{
		{"https://facebook.game.example:4458", new EnvironmentSettings { GameEnvironment = ServicesConfig.GameEnvironment.Integration }},

		{"https://integration.game.example/FACEBOOK_APP_ID_01",   new EnvironmentSettings { FacebookEnvironmentId = 1,  GameEnvironment = ServicesConfig.GameEnvironment.Integration }},
		{"https://staging.game.example",                          new EnvironmentSettings { FacebookEnvironmentId = 2,  GameEnvironment = ServicesConfig.GameEnvironment.Staging }},
		{"https://production.game.example",                       new EnvironmentSettings { FacebookEnvironmentId = 3,  GameEnvironment = ServicesConfig.GameEnvironment.Production }},
		{"https://integration.game.example/FACEBOOK_APP_ID_04",   new EnvironmentSettings { FacebookEnvironmentId = 4,  GameEnvironment = ServicesConfig.GameEnvironment.Integration }},
		{"https://integration.game.example/FACEBOOK_APP_ID_05",   new EnvironmentSettings { FacebookEnvironmentId = 5,  GameEnvironment = ServicesConfig.GameEnvironment.Integration }},
		{"https://integration.game.example/FACEBOOK_APP_ID_06",   new EnvironmentSettings { FacebookEnvironmentId = 6,  GameEnvironment = ServicesConfig.GameEnvironment.Integration }},
		{"https://integration.game.example/FACEBOOK_APP_ID_07",   new EnvironmentSettings { FacebookEnvironmentId = 7,  GameEnvironment = ServicesConfig.GameEnvironment.Integration }},
		{"https://integration.game.example/FACEBOOK_APP_ID_08",   new EnvironmentSettings { FacebookEnvironmentId = 8,  GameEnvironment = ServicesConfig.GameEnvironment.Integration }},
		{"https://integration.game.example/FACEBOOK_APP_ID_09",   new EnvironmentSettings { FacebookEnvironmentId = 9,  GameEnvironment = ServicesConfig.GameEnvironment.Integration }},

		{"https://integration.game.example/FACEBOOK_APP_ID_10",   new EnvironmentSettings { FacebookEnvironmentId = 10,  GameEnvironment = ServicesConfig.GameEnvironment.Integration }},
		{"https://integration.game.example/FACEBOOK_APP_ID_11",   new EnvironmentSettings { FacebookEnvironmentId = 11,  GameEnvironment = ServicesConfig.GameEnvironment.Integration }},
		{"https://integration.game.example/FACEBOOK_APP_ID_12",   new EnvironmentSettings { FacebookEnvironmentId = 12,  GameEnvironment = ServicesConfig.GameEnvironment.Integration }},

		{"https://integration.game.example/FACEBOOK_APP_ID_13",   new EnvironmentSettings { FacebookEnvironmentId = 13,  GameEnvironment = ServicesConfig.GameEnvironment.Integration }},
		{"https://integration.game.example/FACEBOOK_APP_ID_14",   new EnvironmentSettings { FacebookEnvironmentId = 14,  GameEnvironment = ServicesConfig.GameEnvironment.Integration }},
		{"https://integration.game.example/FACEBOOK_APP_ID_15",   new EnvironmentSettings { FacebookEnvironmentId = 15,  GameEnvironment = ServicesConfig.GameEnvironment.Integration }},
		{"https://integration.game.example/FACEBOOK_APP_ID_16",   new EnvironmentSettings { FacebookEnvironmentId = 16,  GameEnvironment = ServicesConfig.GameEnvironment.Integration }},
		{"https://integration.game.example/FACEBOOK_APP_ID_17",   new EnvironmentSettings { FacebookEnvironmentId = 17,  GameEnvironment = ServicesConfig.GameEnvironment.Integration }},
		{"https://integration.game.example/FACEBOOK_APP_ID_18",   new EnvironmentSettings { FacebookEnvironmentId = 18,  GameEnvironment = ServicesConfig.GameEnvironment.Integration }},
		{"https://integration.game.example/FACEBOOK_APP_ID_19",   new EnvironmentSettings { FacebookEnvironmentId = 19,  GameEnvironment = ServicesConfig.GameEnvironment.Integration }},
		{"https://integration.game.example/FACEBOOK_APP_ID_20",   new EnvironmentSettings { FacebookEnvironmentId = 20,  GameEnvironment = ServicesConfig.GameEnvironment.Integration }},
		{"https://integration.game.example/FACEBOOK_APP_ID_21",   new EnvironmentSettings { FacebookEnvironmentId = 21,  GameEnvironment = ServicesConfig.GameEnvironment.Integration }},
		{"https://integration.game.example/FACEBOOK_APP_ID_22",   new EnvironmentSettings { FacebookEnvironmentId = 22,  GameEnvironment = ServicesConfig.GameEnvironment.Integration }},
		{"https://integration.game.example/FACEBOOK_APP_ID_23",   new EnvironmentSettings { FacebookEnvironmentId = 23,  GameEnvironment = ServicesConfig.GameEnvironment.Integration }}
	};
	#endregion
	
	public override void StartPlatformSpecificBootstrapSequence ()
	{
		// On the web player Application.dataPath is the address the player was loaded from. The
		// dependency graph is fetched relative to it, and the same value is matched against the
		// prefixes above.
		_dependencyGraphFilePath = FileSystemUtils.BuildPlatformSpecificPath(Application.dataPath + "/AssetBundles/DependencyGraph.json");

		// Keeps the player running while its window is unfocused, so loading steps keep advancing.
		if(Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer)
		{
			Application.runInBackground = true;
		}

		InitCommandHandlers();

		// Bootstrapping needs to wait until version info is available before it can continue
		VersionNumber.Instance.WaitForVersionInfo(			DisplaySplashImage			);

		_bootstrapSequence.Add(SetupLoadingMessagesFromDeviceLanguage);
		_bootstrapSequence.Add(LoadTweakData);
		_bootstrapSequence.Add(LoadGameAnalytics);
		_bootstrapSequence.Add(LoadFacebookSettings);
		// Runs after LoadFacebookSettings has made the settings asset ready, and before any login
		// step.
		_bootstrapSequence.Add(InferFacebookAppIdFromURL);

		_bootstrapSequence.Add(LoadPlayerData);

		_bootstrapSequence.Add(AttemptToPerformLogin);
		// Resolves to the parameterless overload in this class, not the base method that takes
		// forceToMainMenu.
		_bootstrapSequence.Add(CheckIfUserIsLoggedIn);

		_bootstrapSequence.Add(ApplyLocalisationTweakData);
		_bootstrapSequence.Add(RefreshLoadingMessagesFromPlayerLanguage);
		
		// Ends the sequence: it removes the login handlers and loads the first scene after the
		// first save load, without calling ProcessNextAction.
		_bootstrapSequence.Add(LoadCurrentMapArea);
	}

	/// <summary>
	/// Compares Application.dataPath with each prefix. On a match it sets the Facebook app index
	/// and the services environment, then advances.
	/// </summary>
	private void InferFacebookAppIdFromURL()
	{
		var url = Application.dataPath;
		foreach (var env in _facebookEnvironments)
		{
			if (url.StartsWith(env.Key))
			{
				FBSettings.Instance.SetAppIndex(env.Value.FacebookEnvironmentId);
				ServicesConfig.Instance.SetServiceEnvironment(env.Value.GameEnvironment);
				ProcessNextAction();
				return;
			}
		}
		// With no matching prefix this throws from inside the sequence and ProcessNextAction is
		// never called, so start-up stops here.
		throw new InvalidOperationException("Couldn't infer Facebook App ID from URL: " + url);
	}
	
	private void CheckIfUserIsLoggedIn()
	{
		// Removes the handler added in ReadyToAttemptLogin, so further initialisation events
		// cannot skip ahead.
		LoginManager.Instance.OnInitialisationComplete -= ProcessNextAction;
		// Both branches advance only on login success. A failure runs LoginFailedCanvas and leaves
		// the sequence stopped, and progress events go to LoginProgressUpdated.
		if (FB.IsLoggedIn)
		{
			// The user is logged in - move to loading the game, but watch if it fails
			LoginManager.Instance.OnLoginSuccess += ProcessNextAction;
			LoginManager.Instance.OnLoginFail += LoginFailedCanvas;
			LoginManager.Instance.OnProgressUpdate += LoginProgressUpdated;
		}
		else
		{
			// A user who is not logged in is sent through the Facebook login first; the handlers
			// are then the same as in the logged-in branch.
			LoginManager.Instance.PerformFacebookLogin();
			LoginManager.Instance.OnLoginSuccess += ProcessNextAction; 
			LoginManager.Instance.OnLoginFail += LoginFailedCanvas;
			LoginManager.Instance.OnProgressUpdate += LoginProgressUpdated;
		}
	}	

	#region Apply Localisation After Login
	
	// re-apply the localisation - as the player data is now loaded, the language can be changed!
	private void RefreshLoadingMessagesFromPlayerLanguage()
	{
		// Uses the language stored in player data instead of the device language applied earlier
		// by SetupLoadingMessagesFromDeviceLanguage; LoadPlayerData ran several steps before this
		// one.
		string playerLanguage = PlayerData.Instance.LanguageCode;
		
		LoadingTextManager.Instance.ApplyLoadingTextForLanguage(playerLanguage);

		ProcessNextAction();
	}

	#endregion Apply Localisation
		
}
