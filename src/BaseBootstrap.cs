/*
 * Runs app start-up as a queue of steps. A subclass fills _bootstrapSequence in
 * StartPlatformSpecificBootstrapSequence, Awake starts it, and each step hands control on by
 * calling ProcessNextAction when its work is done, often from an asynchronous callback or
 * coroutine. A step that never calls ProcessNextAction stops the chain there, which is how the
 * final login and scene-loading steps end it. Every call to ProcessNextAction adds a fixed amount
 * to the shared progress value shown by ProgressMonitor, and login events can move the bar further
 * in between. Login handlers are subscribed on LoginManager during the sequence and removed again
 * just before a scene is loaded.
 */
using UnityEngine;
using Match3;
using P31.DMS;
using P31;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fabric;
using Opencoding.CommandHandlerSystem;

public class BaseBootstrap : MonoBehaviour
{
	[SerializeField] public UITexture _LoadingTexture;
	[SerializeField] public LoadingBar _LoadingBar;
	[SerializeField] public GameObject _GameAnalyticsSystemTracker;

	protected TweakDataLoader _tweakDataLoader;

	protected float _bootstrapProgress;
	protected string _dependencyGraphFilePath = string.Empty;

	AssetReference<GA_Settings> gameAnalyticsAssetReference;
	AssetReference<FBSettings> facebookAssetReference;

	/// <summary>
	/// Share of the progress bar given to login; LoginProgressUpdated scales the login progress by
	/// it and adds that to the steps already counted.
	/// </summary>
	protected const float LOGIN_TASK_WEIGHT = 0.3f;
	
	/// <summary>
	/// Progress added by each call to ProcessNextAction. The first call from Awake counts too, so
	/// after Awake and three finished steps the value is 4 × 0.03 = 0.12.
	/// </summary>
	const float TASK_WEIGHT = 0.03f;
	
	/// <summary>
	/// Steps run front to back. Each step must call ProcessNextAction once when it is done; an
	/// extra call would start the step after next early.
	/// </summary>
	protected List<System.Action> _bootstrapSequence = new List<System.Action>();

	/// <summary>
	/// Awake is called automatically when the game object is first instantiated.
	/// </summary>
	void Awake()
	{
		LoadingAnalyticsHelper.Setup();

		// Must run before the first ProcessNextAction so the queue is already filled. The base
		// version adds nothing, and ProcessNextAction on an empty queue only bumps progress.
		StartPlatformSpecificBootstrapSequence();

		ProcessNextAction();
	}

	public virtual void StartPlatformSpecificBootstrapSequence()
	{
	}

	protected void InitCommandHandlers()
	{
        CommandHandlers.RegisterCommandHandlers(this);
	}

	private void OnDestroy()
	{
		if(_LoadingTexture.mainTexture != null)
		{
			Resources.UnloadAsset(_LoadingTexture.mainTexture);
		}

		// The Facebook settings reference is kept for the whole start-up and released here, while
		// the GameAnalytics reference is released in its own ready callback.
		if(facebookAssetReference != null)
		{
			facebookAssetReference.Dispose();
		}

		StopAllCoroutines();
	}

	#region Load Dependency Hierarchy
	/// <summary>
	/// Polls once per frame until the asset bundle manager exists. It then downloads the dependency
	/// graph from _dependencyGraphFilePath, which the subclass sets, hands the text to the manager
	/// and advances the sequence.
	/// </summary>
	protected IEnumerator LoadDependencyHierarchy()
	{
		// Wait for asset bundle manager to be ready
		while (AssetBundleManager.Instance == null)
		{
			yield return new WaitForEndOfFrame();
		}

		// Load the file containing the hierarchy
		WWW request = new WWW(_dependencyGraphFilePath);

		// wait for the file to be downloaded
		yield return request;

		// Load the hierarchy graph
		AssetBundleManager.Instance.LoadDependencyHierarchy(request.text);

		ProcessNextAction();
	}
	#endregion Load Dependency Hierarchy

	#region Load Story Data
	protected void DisplaySplashImage()
	{
		_LoadingTexture.transform.localScale = UIUtilities.GetAdjustedScaleForVisibleArea(_LoadingTexture.mainTexture, Defines.VisibleWidthOfLoadingTexture, Defines.VisibleHeightOfLoadingTexture);
		_LoadingTexture.gameObject.SetActive(true);
	}

	protected void LoadTweakData()
	{
		// Everything waits for version info because the loader is tagged with the current
		// major/minor/revision. The loader's CompleteAction advances the sequence once its
		// coroutine finishes.
		VersionNumber.Instance.WaitForVersionInfo(delegate
												  {
			_tweakDataLoader = TweakLoaderFactory.NewLoader();
			_tweakDataLoader.ABVersion = VersionNumber.Instance.VersionInfo.MajorMinorRevision;
			_tweakDataLoader.CompleteAction = delegate
			{
				ProcessNextAction();
			};
			StartCoroutine(_tweakDataLoader.Process());
		});
	}
	#endregion Load Story Data

	#region ApplyLocalisation
		
	protected void SetupLoadingMessagesFromDeviceLanguage()
	{
		DefferredCallbackManager.Load();

		LoadingTextManager.Instance.Load(LoadingTextLoaded);
	}

	/// <summary>
	/// Callback for the loading-text load. It applies the text for the device language and only
	/// then advances the sequence.
	/// </summary>
	private void LoadingTextLoaded()
	{
		string deviceLanguage = DeviceManager.Instance.DeviceLanguage;

		LoadingTextManager.Instance.ApplyLoadingTextForLanguage(deviceLanguage);

		ProcessNextAction();
	}

	#endregion Apply Localisation

	#region Crash Reporting
	protected void ProcessCrashReport() {
		if (CrashReport.lastReport != null) {
			// Splits on both CRLF and LF line ends. Because "\r\n" is listed first, a CRLF pair is
			// taken as one separator and no stray "\r" is left on any line.
			string[] logLines = CrashReport.lastReport.text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
			string[] validKeyPrefixes = { "Version:", "Hardware Model:", "OS Version:" };
			System.Text.StringBuilder eventString = new System.Text.StringBuilder("iOS Crash::");


			// Keeps only lines that begin with one of the three prefixes. For example, "OS
			// Version:   7.1" becomes ", OS Version: 7.1", which gives an event such as "iOS
			// Crash::, Version: 1.2, OS Version: 7.1".
			foreach(string line in logLines) {
				foreach(string prefix in validKeyPrefixes) {
					if (line.StartsWith(prefix)) {
						eventString.AppendFormat(", {0} {1}", prefix, line.Remove(0, prefix.Length).Trim());
					}
				}
			}

			GA.API.Error.NewEvent(GA_Error.SeverityType.critical, eventString.ToString());
			// Removes the stored reports, so lastReport is null on the next run and the same crash
			// is not sent twice.
			CrashReport.RemoveAll();
		}

		// Advances whether or not there was a report.
		ProcessNextAction();
	}
	#endregion Crash Reporting

	#region GameAnalytics
	protected void LoadGameAnalytics()
	{
		string physicalPathToFile = string.Format("{0}:{1}/{2}", "GameAnalytics", "GameAnalytics", "GA_Settings");
		gameAnalyticsAssetReference = new AssetReference<GA_Settings>(physicalPathToFile);

		gameAnalyticsAssetReference.WhenReady(() => 
		{
			// Runs once the settings asset is ready. It stamps the build version, sends an
			// initialisation design event and releases the asset reference, and only then enables
			// the tracker object.
			GA.SettingsGA.Build = VersionNumber.Instance.VersionInfo.Version;

			GA.API.Design.NewEvent("ga_initialised");
	
			gameAnalyticsAssetReference.Dispose();

			_GameAnalyticsSystemTracker.SetActive(true);
	
			ProcessNextAction();
		});
	}
	#endregion GameAnalytics

	#region PlayerData
	protected void LoadPlayerData()
	{
		// This step does not wait for these three loads; ReadyToAttemptLogin later waits for each
		// one's IsReady flag.
		BuildConfig.Load();
		PlayerData.Load();
		MapProgressController.Load();

		ProcessNextAction();
	}
	#endregion PlayerData


	#region Apply Localisation
	protected void ApplyLocalisationTweakData()
	{
		LocalisationController.Instance.ApplyTweakData();
	
		ProcessNextAction();
	}

	#endregion Apply Localisation

	#region Facebook
	protected void LoadFacebookSettings()
	{
		// Store the physical file path
		string physicalPathToFile = string.Format("{0}:{1}/{2}", "FacebookSettings", "Facebook", "FacebookSettings");
		facebookAssetReference = new AssetReference<FBSettings>(physicalPathToFile);

		// Advances only when the settings asset is ready; the reference is kept and released in
		// OnDestroy.
		facebookAssetReference.WhenReady(() => ProcessNextAction());
	}
	#endregion

	#region AttemptToPerformLogin

	protected void AttemptToPerformLogin()
	{
		LoginManager.Load();

		StartCoroutine(ReadyToAttemptLogin());
	}

	protected IEnumerator ReadyToAttemptLogin()
	{
		// Checked once per frame. Login needs LoginManager, player data and map progress to all be
		// ready.
		while(LoginManager.IsReady == false ||
		      PlayerData.IsReady == false ||
		      MapProgressController.IsReady == false)
		{	
			yield return null;
		}

		// The tutorials come from the tweak data; once the save is loaded they can tell which are done.
		SaveManager.Instance.WaitForFirstLoad(TutorialManager.Instance.LoadTutorials);

		// Subscribing before InitialiseFacebook means completion is still seen if it is raised
		// during that call. CheckIfUserIsLoggedIn and the scene-loading steps remove this handler
		// again.
		LoginManager.Instance.OnInitialisationComplete += ProcessNextAction;
		LoginManager.Instance.InitialiseFacebook();
	}
	
	#endregion AttemptToPerformLogin

	#region SendAppLaunchedEvent
	protected void SendAppLaunchedEvent()
	{
		AdXManager.AppLaunched(PlayerData.Instance.IsTheInitialRunAfterInstall);
		
		ProcessNextAction();
	}
	#endregion SendAppLaunchedEvent

	#region LoadMainMenu

	/// <summary>
	/// In the webplayer, the canvas will load the default URL configured in the FB tab in the editor. This will send the user to
	/// the facebook canvas. This isn't ideal, so the app will reset the URL as fast as possible
	/// </summary>
	protected void LoginFailedCanvas()
	{
		Application.ExternalEval("window.parent.location = 'https://www.facebook.com/appcenter/moshlingrescue';");
	}

	protected void LoadMainMenu()
	{
		Debug.LogWarning("Loading mainmenu");
		// Removes every handler the login steps may have added, so later login events cannot run
		// sequence steps or LoginFailedCanvas once the scene starts loading. Removing a handler
		// that was never added does nothing.
		LoginManager.Instance.OnLoginSuccess 		-= ProcessNextAction;
		LoginManager.Instance.OnLoginFail 			-= LoginFailedCanvas;
		LoginManager.Instance.OnLoginFail -= ProcessNextAction;
		LoginManager.Instance.OnInitialisationComplete -= ProcessNextAction;
		LoginManager.Instance.OnProgressUpdate		-= LoginProgressUpdated;

		SceneLoader.Instance.DownloadAndLoadScene("MainMenu", null, false, delegate
		{
		});
	}
		
	protected void LoadCurrentMapArea()
	{
		LoginManager.Instance.OnLoginSuccess 		-= ProcessNextAction;
		// Also removes itself. CheckIfUserIsLoggedIn can subscribe it to both success and failure,
		// so whichever fires first loads the scene and the other cannot run it again.
		LoginManager.Instance.OnLoginSuccess 		-= LoadCurrentMapArea;
		LoginManager.Instance.OnLoginFail 			-= LoginFailedCanvas;
		LoginManager.Instance.OnLoginFail 			-= ProcessNextAction;
		LoginManager.Instance.OnLoginFail 			-= LoadCurrentMapArea;
		LoginManager.Instance.OnInitialisationComplete -= ProcessNextAction;
		LoginManager.Instance.OnProgressUpdate		-= LoginProgressUpdated;

		// The first scene is loaded only after the save manager's first load has finished.
		SaveManager.Instance.WaitForFirstLoad( () => 
		{
			SceneLoadingUtils.LoadIntoFirstScene(false);
		});
	}
	#endregion LoadMainMenu
	#region SponsorPay
	protected void LoadSponsorPay()
	{
		// if the identity game user id has not been set... do not load sponsorpay
		if (string.IsNullOrEmpty(PlayerData.Instance.IdentityGameUserId))
		{
			Debug.LogWarning("Not loading SponsorPay, as the user does not have an identity user id");
			ProcessNextAction();
			return;
		}

		string masId = PlayerData.Instance.IdentityGameUserId;

		string appId = "YOUR_SPONSORPAY_APP_ID";
		string securityToken = "YOUR_SPONSORPAY_SECURITY_TOKEN";

		SponsorPayPluginMonoBehaviour.PluginInstance.Start( appId, masId, securityToken );
		SponsorPayPluginMonoBehaviour.PluginInstance.ShowVCSNotifications( true );
		SponsorPayHandler.Start();

		Debug.Log("SponsorPay has been started");

		ProcessNextAction();
	}
	#endregion

	#region Version Support
	protected void CheckIfVersionIsSupported ()
	{
		SupportedVersion.RequestABData();
		// Success with a false first value means the version is not supported, so the user is
		// forced to the main menu. If the request fails, the user is not forced.
		Futures.When (SupportedVersion.IsCurrentVersionSupported ())
			.AllSuccessful (futures =>	CheckIfUserIsLoggedIn (futures.First ().Value == false))
			.AllFailed (futures => CheckIfUserIsLoggedIn (forceToMainMenu: false));
	}
	#endregion
	#region FB Login

	protected void CheckIfUserIsLoggedIn(bool forceToMainMenu)
	{		
		// Takes off the handler added in ReadyToAttemptLogin, so further initialisation events
		// cannot run more steps.
		LoginManager.Instance.OnInitialisationComplete -= ProcessNextAction;
		if (FB.IsLoggedIn)
		{
			// Neither branch calls ProcessNextAction. Forced or logged-out users go straight to
			// the main menu with progress raised by 1, while logged-in users wait for a login
			// result, and either result runs LoadCurrentMapArea.
			if (forceToMainMenu)
			{
				UpdateBootstrapProgress(1f);
				LoadMainMenu();
			}
			else
			{
				// The user is logged in - move to loading the game, but watch if it fails
				LoginManager.Instance.OnLoginSuccess += LoadCurrentMapArea;
				LoginManager.Instance.OnLoginFail += LoadCurrentMapArea;   // do the login anyway just in case the app id works
				LoginManager.Instance.OnProgressUpdate += LoginProgressUpdated;
			}
		}
		else
		{
			// load main menu, and the user can do the  sponsor pay f2p offer to login, not the webplayer
			UpdateBootstrapProgress(1f);
			LoadMainMenu();
		}
	}
	#endregion FB Login

	protected void ProcessNextAction()
	{
		UpdateBootstrapProgress();

		// The step is removed before it runs, so a step that calls ProcessNextAction synchronously
		// gets the following step, not itself again.
		if(_bootstrapSequence.Count > 0)
		{
			System.Action task = _bootstrapSequence[0];
			_bootstrapSequence.RemoveAt(0);
			task();
		}
	}

	/// <summary>
	/// Adds TASK_WEIGHT by default; CheckIfUserIsLoggedIn passes 1f when it leaves for the main
	/// menu.
	/// </summary>
	protected void UpdateBootstrapProgress(float progress = TASK_WEIGHT)
	{
		_bootstrapProgress += progress;
		ProgressMonitor.Instance.ProgressStartValue = _bootstrapProgress;
	}
	protected virtual void LoginProgressUpdated()
	{
		// Example: with 0.12 already counted and login reporting 0.5, the bar's start value is
		// 0.12 + 0.5 × 0.3 = 0.27. _bootstrapProgress itself is not changed.
		ProgressMonitor.Instance.ProgressStartValue = _bootstrapProgress + LoginManager.Instance.GetLoginProgress() * LOGIN_TASK_WEIGHT;
	}
}
