/*
 * A settings window that stops game time while it is open and restores it when left through close,
 * resume, retry or back. ShowFor opens it on the game window stack, and SetupWith then picks which
 * buttons show for in-level or map use. OnWindowOpen hooks up the volume sliders and the
 * outside-click closer, and OnWindowClose removes them, so each opening holds one subscription.
 * The static RetrySelected flag carries a retry choice past the window into HandleWindowClose.
 * While the intro video plays, _playingVideo stops the close, retry, back, log-out and intro
 * handlers.
 */
using UnityEngine;
using System;
using Match3;

public class SettingsUI : UIWindow<SettingsUI>
{
    /// <summary>
    /// The placeholders are filled in UpdateContactUsButton in this order: game user id, escaped
    /// operating system, version, escaped device details.
    /// </summary>
    private const string CONTACT_FORM_URL = "http://support.example/helpdesk/dispatch/connection?lang=en_GB&Screen=MoshlingRescue_ContactForm&MRGameID={0}&MRPlayerOS={1}&MRVersion={2}&MobileDevice={3}";

    /// <summary>
    /// SetupWith handles only InGame and InMap; any other value is stored but changes no buttons.
    /// </summary>
    public enum ShowMode
    {
        InGame,
        InMap,
        Count
    }
    public GameObject _ResumeButton = null;
    public GameObject _CloseButton = null;
    public GameObject _LogOutButton = null;
    public GameObject _RetryButton = null;
    public GameObject _BackButton = null;
    public GameObject _PlayIntroButton = null;
    public GameObject _GooglePlayLoginButton = null;
    public GameObject _GooglePlayAchievementsButton = null;
    public GameObject _CreditsButton = null;
    public UISlider _MusicSlider = null;
    public UISlider _FXSlider = null;
    public UILabel _VersionNumberLabel = null;
    public WebLinkButton _ContactUsButton = null;

    /// <summary>
    /// Time scale in force when the window opened. Close and retry put it back after OnWindowOpen
    /// sets it to zero.
    /// </summary>
    private float _prevTimeScale = 1.0f;

    /// <summary>
    /// Static so the static HandleWindowClose can read it after the window closes.
    /// RetryButtonPressed sets it and CloseButtonPressed clears it, so only a retry leaves it true.
    /// </summary>
    private static bool RetrySelected = false;

    /// <summary>
    /// True from PlayIntroButtonPressed until the video has faded back in.
    /// </summary>
    private bool _playingVideo = false;
    private VideoPlayer _videoPlayer = null;
    private ShowMode _showMode;

    protected override void Awake()
    {
        base.Awake();

        // The close and resume buttons are optional and both simply close the window; most of the
        // other buttons are wired without a null check.
        if (_CloseButton != null)
        {
            UIEventListener.Get(_CloseButton).onClick += delegate( GameObject go)
            {
                CloseButtonPressed();
            };
        }
		
		if(_ResumeButton != null)
		{
			UIEventListener.Get(_ResumeButton).onClick += delegate(GameObject go) 
			{ 
				CloseButtonPressed(); 
			};
		}

		UIEventListener.Get(_RetryButton).onClick += delegate(GameObject go)
		{
			RetryButtonPressed();
		};

        UIEventListener.Get(_BackButton).onClick += delegate(GameObject go)
        {
            BackButtonPressed();
        };

        UIEventListener.Get(_VersionNumberLabel.gameObject).onClick += delegate(GameObject go)
        {
            VersionTapped();
        };

        UIEventListener.Get(_CreditsButton).onClick += delegate(GameObject go)
        {
            CreditsButtonPressed();
        };

        // The login button is wired only inside this check, so it gets a handler only when the
        // achievements button is assigned.
        if (_GooglePlayAchievementsButton != null)
        {
            UIEventListener.Get(_GooglePlayAchievementsButton).onClick += delegate(GameObject go)
            {
                OnGooglePlayAchievementsButtonClicked();
            };

            UIEventListener.Get(_GooglePlayLoginButton).onClick += delegate(GameObject go)
            {
                OnGooglePlayLoginButtonClicked();
            };
        }

        // Runs before any mode is set, so the Google Play buttons are hidden from the start.
        UpdateGooglePlayButtonStates();
        
        UIEventListener.Get(_LogOutButton).onClick += delegate(GameObject go)
        {
            LogOutButtonPressed();
        };

        UIEventListener.Get(_PlayIntroButton).onClick += delegate(GameObject go)
        {
            PlayIntroButtonPressed();
        };
    }

    private void CreditsButtonPressed()
    {
        // Stops outside clicks from closing settings while the credits screen is up. CreditsClosed
        // adds the handler back, keeping a single subscription.
        CreditsUI.Open(CreditsClosed);
        ClickCatcher.Instance.OnClick -= CloseButtonPressed;
    }

    private void CreditsClosed()
    {
        ClickCatcher.Instance.OnClick += CloseButtonPressed;
    }

    private void OnGooglePlayAchievementsButtonClicked()
    {
        Social.ShowAchievementsUI();
    }

    private void OnGooglePlayLoginButtonClicked()
    {
        // Stores the login result on the helper, then refreshes the buttons from inside the
        // callback.
        GooglePlayHelper.Instance.Login(delegate(bool success)
        {
            GooglePlayHelper.Instance.HasLoggedIntoPlay = success;

            // Update the Google Play Buttons
            UpdateGooglePlayButtonStates();
        });
    }

    /// <summary>
    /// Hides both Google Play buttons. Update calls this every frame, so they stay hidden whatever
    /// the login result.
    /// </summary>
    private void UpdateGooglePlayButtonStates()
    {
        DisableGooglePlayButtons();
    }

    private void DisableGooglePlayButtons()
    {
        // Both buttons must be assigned; if either is missing, neither is touched.
        if(_GooglePlayLoginButton == null || _GooglePlayAchievementsButton == null)
            return;

        _GooglePlayAchievementsButton.gameObject.SetActive(false);
        _GooglePlayLoginButton.gameObject.SetActive(false);
    }

    public override void OnWindowOpen()
    {
        // Pauses game time while the window is open. The old value is kept so that closing
        // restores it rather than forcing 1.
        _prevTimeScale = Time.timeScale;
        Time.timeScale = 0.0f;

        // Fills the contact link with the device model straight away; OnSessionInfoObtained may
        // later replace it with the user agent.
        UpdateContactUsButton(SystemInfo.deviceModel);

        if (_MusicSlider != null)
        {
            // Added here and removed in OnWindowClose, so reopening the window does not stack a
            // second handler.
            _MusicSlider.onValueChange += MusicSliderValueChanged;
            _MusicSlider.sliderValue = SoundManager.Instance.GetMusicVolume();
            // With music off, the slider is disabled and its thumb is drawn at half alpha.
            bool musicOn = SoundManager.Instance.IsMusicEnabled();
            _MusicSlider.enabled = musicOn;
            UISprite thumb = _MusicSlider.thumb.gameObject.GetComponent<UISprite>();
            if (thumb != null)
            {
                thumb.alpha = musicOn ? 1 : 0.5f;
            }
        }

        if (_FXSlider != null)
        {
            _FXSlider.onValueChange += FXSliderValueChanged;
            _FXSlider.sliderValue = SoundManager.Instance.GetSoundVolume();
        }

        // A click outside the window closes it by the same path as the close button.
        ClickCatcher.Instance.OnClick += CloseButtonPressed;

        UpdateLogoutButton();
        VersionInfo versionInfo = VersionNumber.Instance.VersionInfo;
        // Shows Major.Minor.Revision, for example 1.4.2; tapping the label swaps in the friendly
        // version.
        _VersionNumberLabel.FormatFromLocaKey(string.Format("{0}.{1}.{2}", versionInfo.Major, versionInfo.Minor, versionInfo.Revision));

        base.OnWindowOpen();
    }

    public override void OnWindowClose()
    {
        ClickCatcher.Instance.OnClick -= CloseButtonPressed;

        if (_MusicSlider != null)
        {
            _MusicSlider.onValueChange -= MusicSliderValueChanged;
        }

        if (_FXSlider != null)
        {
            _FXSlider.onValueChange -= FXSliderValueChanged;
        }
        
        base.OnWindowClose();
    }

    /// <summary>
    /// The label text follows LoginManager's state. Update calls this every frame, so the button
    /// switches to log in on the frame after a logout.
    /// </summary>
    private void UpdateLogoutButton()
    {
        if (_LogOutButton == null)
        {
            return;
        }
        
        UILabel logoutLabel = _LogOutButton.GetComponentInChildren<UILabel>();
        
        if (logoutLabel == null)
        {
            return;
        }

        if (LoginManager.Instance.IsLoggedIn)
        {
            logoutLabel.locaKey = "MAIN_MENU_FACEBOOK_LOGOUT";
        }
        else
        {
            logoutLabel.locaKey = "MAIN_MENU_FACEBOOK_LOGIN";
        }
    }

    /// <summary>
    /// The first callback applies the mode to the opened Instance, and HandleWindowClose is passed
    /// as the final callback.
    /// </summary>
    public static void ShowFor(ShowMode showMode)
    {
        OpenUIWindow(WindowStackController.Instance.GameWindowStack, delegate(object settingsUI)
        {
            SettingsUI.Instance.SetupWith(showMode);
        },
        delegate(object whocares)
        {
        }, HandleWindowClose);
    }

    /// <summary>
    /// Acts only when the window was left through retry. With at least one life it restarts the
    /// level; otherwise it opens the life purchase, whose callback refills lives and then restarts.
    /// </summary>
    static void HandleWindowClose()
    {
        if (RetrySelected)
        {
            if (PlayerData.Instance.NumberOfLives > 0)
            {
                ReloadScene();
            }
            else
            {
                BuyItemUI.ShowFor(InGameCurrencyItemPurchaser.GetLifePurchaseType(), delegate()
                    {
                        PlayerData.Instance.RefillLives();
                        ReloadScene();
                    });
            }
        }
    }

    /// <summary>
    /// In-level mode hides credits, log-out, intro and Google Play, and shows back and retry only
    /// while the game is not ending. Map mode shows the opposite set. Close and resume are swapped
    /// only in portrait; in landscape they keep their previous state.
    /// </summary>
    private void SetupWith(ShowMode showMode)
    {
        _showMode = showMode;
        
        if (_showMode == ShowMode.InGame)
        {
            _CreditsButton.SetActive(false);
            _BackButton.SetActive(!Match3Controller.Instance.ModelInterface.IsGameEnding);
            _RetryButton.SetActive(!Match3Controller.Instance.ModelInterface.IsGameEnding);
		
            if(DeviceManager.Instance.Orientation == DeviceManager.OrientationType.PORTRAIT)
            {
                if (_CloseButton != null)
                {
                    _CloseButton.gameObject.SetActive(false);
                }

                if(_ResumeButton != null)
                {
                    _ResumeButton.gameObject.SetActive(true);
                }
            }

            _LogOutButton.SetActive(false);
            _PlayIntroButton.SetActive(false);
            DisableGooglePlayButtons();
        }
        else if (_showMode == ShowMode.InMap)
        {
            _CreditsButton.SetActive(true);
            _BackButton.SetActive(false);
            _RetryButton.SetActive(false);
		
            if(DeviceManager.Instance.Orientation == DeviceManager.OrientationType.PORTRAIT)
            {
                if (_CloseButton != null)
                {
                    _CloseButton.gameObject.SetActive(true);
                }

                if(_ResumeButton != null)
                {
                    _ResumeButton.gameObject.SetActive(false);
                }
            }

            _LogOutButton.SetActive(true);
            _PlayIntroButton.SetActive(true);
            UpdateGooglePlayButtonStates();
        }
    }

    protected override void Update()
    {
        // Refreshes the logout label and re-hides the Google Play buttons every frame while the
        // window updates.
        base.Update();
        UpdateLogoutButton();
		UpdateGooglePlayButtonStates();        
    }

    /// <summary>
    /// Saves volumes, clears any retry choice and restores the time scale before closing. The
    /// resume, outside-click, back, log-in and Android back paths all end up here.
    /// </summary>
    private void CloseButtonPressed()
    {
        if (_playingVideo)
        {
            return;
        }
        
        SoundManager.Instance.SaveVolume();
        RetrySelected = false;
        Time.timeScale = _prevTimeScale;
        CloseUIWindow();
    }

    public override void AndroidBackButtonPressed()
    {
        CloseButtonPressed();
    }

    private void LogOutButtonPressed()
    {
        if (_playingVideo)
        {
            return;
        }
        
        //If logged in log out
        if (FB.IsLoggedIn)
        {
            // Logging out leaves the window open and the label flips on the next Update.
            GA.API.Design.NewEvent ("settings:log_out_pressed");
            LoginManager.Instance.PerformLogout();
            BackendServices.Instance.Logout();
        }
        //Otherwise log in and close the settings ui
        else
        {
            // Logging in closes the window first and then adds the login to WindowCloseCallback.
            GA.API.Design.NewEvent ("settings:log_in_pressed");
            CloseButtonPressed();
            WindowCloseCallback += LoginManager.Instance.PerformFacebookLogin;
        }
    }

	private void RetryButtonPressed()
	{
		if (_playingVideo)
		{
			return;
		}
		
		// Setting the flag before closing is what makes HandleWindowClose restart the level.
		RetrySelected = true;
        Time.timeScale = _prevTimeScale;
		CloseUIWindow();
	}

    /// <summary>
    /// Only the label text changes; the next OnWindowOpen shows the numeric form again.
    /// </summary>
    private void VersionTapped()
    {
        VersionInfo currentVersionInfo = VersionNumber.Instance.VersionInfo;
        _VersionNumberLabel.FormatFromLocaKey(currentVersionInfo.FriendlyVersion);
    }

    private void PlayIntroButtonPressed()
    {
        if (_playingVideo)
        {
            return;
        }
        _playingVideo = true;
        
        // PushDepth here is matched by PopDepth after the fade-in. The fader is raised above this
        // window, and a touch-cancelling overlay opens so input is blocked during the video.
        CameraFader.Instance.PushDepth();
        CameraFader.Instance.SetDepthInFrontOf(this, WindowStackController.Instance.GameWindowStack);
        UIWindow<TouchCancelingOverlay>.OpenUIWindow(WindowStackController.Instance.GameWindowStack,
            delegate(object overlay) {},
            delegate(object overlay) {},
            delegate() {});

        // Fades to black over 0.35 and then starts the video. When the video finishes, the
        // callback destroys the player object, fades back in, closes the overlay, restores fader
        // depth and clears _playingVideo last.
        CameraFader.Instance.FadeOut(delegate() 
        {
            _videoPlayer = VideoPlayer.PlayIntroVideo((VideoPlayer a) => {}, delegate(VideoPlayer player) 
            {
                GameObject.Destroy(_videoPlayer.gameObject);
                CameraFader.Instance.FadeIn(delegate()
                    {
                        UIWindow<TouchCancelingOverlay>.CloseUIWindow();
                        CameraFader.Instance.PopDepth();
                        _playingVideo = false;
                    });
            });
        }, Color.black, 0.35f);
    }

	private static void ReloadScene()
	{
		// Records a game-over event with the retry reason before restarting the level.
		Match3Controller.Instance.FireGameOverAnalyticAndPublishRecording(GameToMapExchangeData.ReasonForChange.retry_from_settings);
		Match3Controller.Instance.RetryLevel(false);
    }

    private void BackButtonPressed()
    {
        if (_playingVideo)
        {
            return;
        }
        
        // Closes first so the time scale is restored, then quits the level and turns off in-game
        // boosts.
        CloseButtonPressed();
        Match3Controller.Instance.HandleGameQuitFromSettings();
		Match3.BoostManager.Instance.DeactivateAllInGameBoosts();
    }

    private void MusicSliderValueChanged(float newValue)
    {
        // The volume changes live as the slider moves; only CloseButtonPressed calls SaveVolume,
        // so retry and intro paths do not save it.
        SoundManager.Instance.SetMusicVolume(newValue);
    }

    private void FXSliderValueChanged(float newValue)
    {
        SoundManager.Instance.SetSoundVolume(newValue);
    }

    public override UIAnimation TransitionIn()
    {
        // Landscape uses the landscape transitions; every other orientation uses the portrait
        // ones.
        if(DeviceManager.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE)
        {
            return WindowStackController.Instance._DefaultLandscapeTransitionIn;
        }
        
        return WindowStackController.Instance._DefaultPortraitTransitionIn;
    }

    public override UIAnimation TransitionOut()
    {
        if(DeviceManager.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE)
        {
            return WindowStackController.Instance._DefaultLandscapeTransitionOut;
        }
        
        return WindowStackController.Instance._DefaultPortraitTransitionOut;
    }

    private void UpdateContactUsButton(string platformDetails)
    {
        // The operating system and device details are URL-escaped; the user id and version are
        // inserted as they are.
        _ContactUsButton._LinkURL = string.Format(CONTACT_FORM_URL, PlayerData.Instance.IdentityGameUserId, WWW.EscapeURL(SystemInfo.operatingSystem), VersionNumber.Instance.VersionInfo.Version, WWW.EscapeURL(platformDetails));
    }

    public void OnSessionInfoObtained(UserAgentUtils.SessionInfo sessionInfo)
    {
        // Rebuilds the link with the session's user agent in place of the device model.
        UpdateContactUsButton(sessionInfo.UserAgent);
    }
}
