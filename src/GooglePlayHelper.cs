using System;
using Saving;
using UnityEngine;

// Convenience class that performs all the functions for the Google Play Games service
public class GooglePlayHelper : SelfInstantiatingSingleton<GooglePlayHelper>, ISelfInstantiatingSingleton, IRegistersSaveSlots
{
    // Configurable settings
    private GooglePlayHelperSettings _googlePlayHelperSettings = null;

    #region Save Variables
    private static BoolSaveable _HasLoggedIntoPlay;
    #endregion

    #region Initialisation
    public void Init() {
        // Activate the Google Play Games platform
        GooglePlayGames.PlayGamesPlatform.Activate();

        // Load settings
        _googlePlayHelperSettings = new GooglePlayHelperSettings();
    }
    #endregion

    #region Login & Logout
    // Attempt a Google Play login
    public void Login( Action<bool> signinComplete ) {
        // Stays true only when the user is already authenticated, which is then reported as true.
        bool alreadyAuthenticated = true;

        // Authenticate and report the result of the Success/Failure Approval
        if (!Social.localUser.authenticated) {
            // The callback alone reports the result, whenever it runs.
            alreadyAuthenticated = false;
            Social.localUser.Authenticate( ( bool success ) => {
                signinComplete( success );
            } );
        }

        if (alreadyAuthenticated) {
            signinComplete( true );
        }
    }

    #endregion

    #region Save Properties
    public bool HasLoggedIntoPlay {
        get { return _HasLoggedIntoPlay.Value; }
        set {
            // Every assignment commits the save at once, so the flag survives a restart.
            _HasLoggedIntoPlay.Value = value;
            SingletonBehaviour<SaveManager>.Instance.Commit();
        }
    }
    #endregion

    #region Achievements
    public void ShowAreaAchievement( int areaIndex ) {
        // Skipped in the editor, before Init has loaded settings, and for an area index outside
        // the configured ID array.
        if (!Application.isEditor &&
            _googlePlayHelperSettings != null &&
            _googlePlayHelperSettings.AreaCompleteAchievements != null &&
            areaIndex >= 0 && areaIndex < _googlePlayHelperSettings.AreaCompleteAchievements.Length) {
            ((GooglePlayGames.PlayGamesPlatform)Social.Active).ReportProgress( _googlePlayHelperSettings.AreaCompleteAchievements[ areaIndex ], 1.0,
                ( bool success ) => {
                    Debug.LogWarning( "Area " + areaIndex + " achievement sent " + success );
                } );
        }
    }
    #endregion

    #region Unity
    public static void RegisterSaveSlots() {
        // Must be run before HasLoggedIntoPlay is read; its default is false.
        _HasLoggedIntoPlay = SingletonBehaviour<SaveManager>.Instance.Save.RegisterBlobOnlyMobile<BoolSaveable>( "HasLoggedIntoPlay", new BoolSaveable( false ) );
    }

    public void OnAwake() {
    }

    public void OnDestroy() {
    }
    #endregion
}
