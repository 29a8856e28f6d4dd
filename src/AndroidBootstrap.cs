/*
 * Runs the Android start-up. Start shows the splash image and adds a back-button handler.
 * StartPlatformSpecificBootstrapSequence initialises the ads SDK and the command handlers, then
 * fetches the expansion file. Outside the editor, once that file is in place and version info has
 * arrived, the remaining steps are queued on the inherited _bootstrapSequence and run one after
 * another through ProcessNextAction. From that point on, every frame recomputes the loading bar's
 * start value from the bootstrap, login and tweak-data progress.
 */
using UnityEngine;

/// <summary>
/// A bootstrap object for Android. Most of the generic bootstrapping logic is
/// in BaseBootstrap, which this inherits from.
/// </summary>
public class AndroidBootstrap : BaseBootstrap
{
    /****************************************************************************
   * Constants
   ****************************************************************************/

    private const float TWEAK_DATA_WEIGHT = 0.7f;

   /// <summary>
   /// Stays false until BootstrapRemainingComponents runs, so LoginProgressUpdated leaves the
   /// progress monitor untouched while the expansion file and version info are still pending.
   /// </summary>
   private bool _obbAvailable = false;

    /// <summary>
    /// Initialises ads and command handlers, then makes sure the expansion
    /// file is available before running the rest of the bootstrap sequence.
    /// </summary>
    public override void StartPlatformSpecificBootstrapSequence() 
    {
      Chartboost.CBBinding.init();
      this.InitCommandHandlers();
      this.LoadObbFile();
    }

    private void Start()
    {
      this.DisplaySplashImage();
      this.AddBackButtonHandler();
    }

    private void AddBackButtonHandler()
    {
        GameObject go = new GameObject("BackButtonHandler");
        go.AddComponent("BackButtonHandler");
    }

   private void CheckIfUserIsLoggedIn()
   {
      // Detaches ProcessNextAction from the initialisation event so that event no longer advances
      // the sequence; from here on, the login events decide what loads next.
      LoginManager.Instance.OnInitialisationComplete -= this.ProcessNextAction;
      if (FB.IsLoggedIn)
      {
         // Success and failure both go to LoadCurrentMapArea, so the map loads whatever the login
         // outcome.
         LoginManager.Instance.OnLoginSuccess += this.LoadCurrentMapArea;
         LoginManager.Instance.OnLoginFail += this.LoadCurrentMapArea;
         LoginManager.Instance.OnProgressUpdate += this.LoginProgressUpdated;
      }
      else
      {
         // When the player is not logged in to Facebook, progress jumps straight to full and the
         // main menu loads instead of the map.
         this.UpdateBootstrapProgress(1.0f);
         this.LoadMainMenu();
      }
   }

   private void LoadObbFile()
   {
      // The editor skips the expansion-file download and only waits for version info.
      if (!Application.isEditor)
      {
         DownloadOBBIfNeeded obbDownloader = this.gameObject.AddComponent<DownloadOBBIfNeeded>();
         obbDownloader.Download(() =>
         {
            // The downloader component is removed once its callback fires, and only then is
            // version info awaited.
            GameObject.Destroy(obbDownloader);
            VersionNumber.Instance.WaitForVersionInfo(() =>
            {
               // The progress start value and the bar are reset to zero so the queued steps fill
               // the bar from empty.
               ProgressMonitor.Instance.ProgressStartValue = 0f;
               _LoadingBar.FillPercent = 0f;
               this.BootstrapRemainingComponents();
            });
         });
      }
      else
      {
         VersionNumber.Instance.WaitForVersionInfo(() =>
         {
            this.BootstrapRemainingComponents();
         });
      }
   }

   private void BootstrapRemainingComponents()
   {
    // Setting this first lets Update start feeding progress into the monitor.
    this._obbAvailable = true;
    // Steps run in the order they are added: tweak data loads before player data and the
    // localisation tweaks, and the Facebook settings load before the login attempt.
    this._bootstrapSequence.Add(this.SetupLoadingMessagesFromDeviceLanguage);
    this._bootstrapSequence.Add(this.LoadTweakData);
    this._bootstrapSequence.Add(this.LoadPlayerData);
    this._bootstrapSequence.Add(this.ApplyLocalisationTweakData);
    this._bootstrapSequence.Add(this.InitialiseGooglePlayServices);
    this._bootstrapSequence.Add(this.LoadGameAnalytics);
    this._bootstrapSequence.Add(this.LoadFacebookSettings);
    this._bootstrapSequence.Add(this.AttemptToPerformLogin);
    this._bootstrapSequence.Add(this.SendAppLaunchedEvent);
    this._bootstrapSequence.Add(this.LoadSponsorPay);
    this._bootstrapSequence.Add(this.CheckIfVersionIsSupported);
  
    // Start login / bootstrapping process
    this.ProcessNextAction();
   }

   private void Update()
   {
      this.LoginProgressUpdated();
   }

    private void InitialiseGooglePlayServices()
    {
        GooglePlayHelper google = SelfInstantiatingSingleton<GooglePlayHelper>.Instance;
        google.Init();

        // A Play login is attempted only for players who have signed in to Play before, and the
        // sequence continues whether that login succeeds or not.
        if (google.HasLoggedIntoPlay)
        {
            google.Login((success) =>
            {
                this.ProcessNextAction();
            });
        }
        else
        {
            this.ProcessNextAction();
        }
    }

   protected override void LoginProgressUpdated()
   {
      if (this._obbAvailable)
      {
         // Each part is weighted and summed; for example, _bootstrapProgress 0.2 with no login
         // manager and fully loaded tweak data gives 0.2 + 0 + 1 * 0.7 = 0.9.
         float loginProgress = SingletonBehaviour<LoginManager>.Instance == null ? 0f : SingletonBehaviour<LoginManager>.Instance.GetLoginProgress() * LOGIN_TASK_WEIGHT;
         float tweakDataProgress = _tweakDataLoader == null ? 0f : _tweakDataLoader.LoadedProgress * TWEAK_DATA_WEIGHT;
         SelfInstantiatingSingletonBehaviour<ProgressMonitor>.Instance.ProgressStartValue = _bootstrapProgress + loginProgress + tweakDataProgress;
      }
   }
}
