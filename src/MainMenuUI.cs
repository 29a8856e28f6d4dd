/*
 * Runs the main menu. It wires the play, Facebook, update and Google Play buttons, checks at start
 * for a login error or an unsupported game version, and every frame keeps the Facebook button and
 * the play button layout in step with login state. Pressing play, or LoginVisualFlow raising
 * OnContinueSelected, optionally plays the intro video and then calls PlayGamePressed, which the
 * owner of this menu sets. Start shows either the connection-error view or the main or deprecated
 * buttons.
 */
using System;
using System.Linq;
using Fabric;
using UnityEngine;

public class MainMenuUI : MonoBehaviour
{
    private Vector3 _playButtonPosition;
    public Action PlayGamePressed { get; set; }

    [SerializeField]
    private Vector2 _playButtonCenter = Vector2.zero;
    public GameObject _PlayButton;
    public GameObject _FacebookButton;
    public GameObject _UpdateGameButton;
    public GameObject _GooglePlayButton;
    public GameObject _ReasonsToConnect;

    [SerializeField]
    private GameObject _MainButtonParent;

    [SerializeField]
    private GameObject _DeprecatedButtonParent;

    [SerializeField]
    private GameObject _ConnectionErrorParent;

    bool _loggingIntoGooglePlay;

    protected void Awake()
    {
        GA.SettingsGA.SetCustomArea("Main_Menu");
        SingletonBehaviour<AnalyticManager>.Instance.PublishEvent(AnalyticDescription.GetAnalyticKey(AnalyticDescription.AnalyticType.MAIN_MENU), null);

        if (_PlayButton)
        {
            UIEventListener.Get(_PlayButton).onClick += g => PlayButtonPressed();
        }
        if (_FacebookButton)
        {
            UIEventListener.Get(_FacebookButton).onClick += g => FacebookButtonPressed();
        }
        if (_UpdateGameButton != null)
        {
            UIEventListener.Get(_UpdateGameButton).onClick += g => UpdateGameButtonPressed();
        }

        // The original position is kept so UpdateFacebookButton can move the play button back when
        // the Facebook button reappears.
        _playButtonPosition = _PlayButton.transform.localPosition;

        // Finishing the login flow acts like pressing play.
        SingletonBehaviour<LoginVisualFlow>.Instance.OnContinueSelected += PlayButtonPressed;

        if(_GooglePlayButton != null)
        {
            // The Google Play button is shown only while the player has not yet signed in to Play.
            if(!SelfInstantiatingSingleton<GooglePlayHelper>.Instance.HasLoggedIntoPlay)
            {
                _GooglePlayButton.SetActive (true);
            }
            else
            {
                _GooglePlayButton.SetActive (false);
            }

            UIEventListener.Get(_GooglePlayButton).onClick += g => GooglePlayButtonPressed();
        }
    }

    private void Start()
    {
        SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.MAIN_MENU_MUSIC);
        SingletonBehaviour<SoundManager>.Instance.SwitchPreset(SoundManager.Presets.DEFAULT);

        // A login error shows only the connection-error view and skips the version check.
        if (SingletonBehaviour<LoginManager>.Instance.HasLoginErrorOccurred)
        {
            ShowConnectionError();
        }
        else
        {
            ShowVersionSupported(true);//Don't want a version supported window flash so defaulting to supported and making call
            CheckIfVersionSupported();
        }
    }

    private void CheckIfVersionSupported()
    {
        Futures.When(SupportedVersion.IsCurrentVersionSupported()).AllSuccessful(futures =>
        {
            // Only the first future's value is used, and the view changes only when all futures
            // succeed; otherwise it stays on the supported default.
            ShowVersionSupported(futures.First().Value);
        });
    }

    private void UpdateFacebookButton()
    {
        // Called every frame from Update, so the layout follows login changes without needing
        // events.
        if (FB.IsLoggedIn)
        {
            _FacebookButton.SetActive(false);
            _ReasonsToConnect.SetActive(false);
             // When logged in, the play button moves to _playButtonCenter and keeps its z.
             _PlayButton.transform.localPosition = new Vector3(_playButtonCenter.x,_playButtonCenter.y, _PlayButton.transform.localPosition.z);
        }
        else
        {
            _FacebookButton.SetActive(true);

            _ReasonsToConnect.SetActive(true);

            var buttonLabel = _FacebookButton.GetComponentInChildren<UILabel>();
            if (buttonLabel != null)
            {
                buttonLabel.text = LocalisationController.Get("MAIN_MENU_FACEBOOK_CONNECT");
                // The label text and scale are reset on every frame while the player is logged
                // out.
                buttonLabel.transform.localScale = new Vector3(60, 60, 1);
            }
            _PlayButton.transform.localPosition = _playButtonPosition;
        }
    }

    private void PlayButtonPressed()
    {
        GA.API.Design.NewEvent("main_menu:play_pressed");

        SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.UI_PLAY);

        // The intro plays only if cinematics are enabled in the settings and the intro has not
        // been seen yet.
        var shouldPlayVideo = SingletonBehaviour<PlayerData>.Instance.PlayerDataSettings.ShowCinematic && !SingletonBehaviour<FocusManager>.Instance.SeenIntro;

        if(!shouldPlayVideo)
        {
            ShowLoadingScreenAndStart();
        }
        else
        {
            GA.API.Design.NewEvent("intro_video:started");
            VideoPlayer.PlayIntroVideo(player =>
            {
                // The first callback hides the menu while the video plays; the second marks the
                // intro as seen and starts the game.
                gameObject.SetActive(false);
            },
                player =>
                {
                    IntroVideoComplete();
                    ShowLoadingScreenAndStart();
                });
        }
    }

    private void GooglePlayButtonPressed()
    {
        // Ignores presses while a Google Play login is still pending, so only one login runs at a
        // time.
        if(_loggingIntoGooglePlay)
        {
            return;
        }

        _loggingIntoGooglePlay = true;

        SelfInstantiatingSingleton<GooglePlayHelper>.Instance.Login((success) =>
        {
            SelfInstantiatingSingleton<GooglePlayHelper>.Instance.HasLoggedIntoPlay = success;
            // On failure the button stays visible so the player can try again.
            _GooglePlayButton.SetActive (!success);
            _loggingIntoGooglePlay = false;
        });
    }

    private void ShowLoadingScreenAndStart()
    {
        PlayGamePressed();
    }

    private void IntroVideoComplete()
    {
        GA.API.Design.NewEvent("intro_video:complete");
        SingletonBehaviour<FocusManager>.Instance.SeenIntro = true;
    }

    private void FacebookButtonPressed()
    {
        GA.API.Design.NewEvent("main_menu:login_pressed");

        SingletonBehaviour<LoginManager>.Instance.PerformFacebookLogin();
    }

    private void UpdateGameButtonPressed()
    {
        // Opens a fixed store listing for this game.
        const string Url = "https://play.google.com/store/apps/details?id=com.zensarex.moshlingrescue";
        Application.OpenURL(Url);
    }

    private void Update()
    {
        // Skips the Facebook layout while BackendServices has no instance.
        if (SingletonBehaviour<BackendServices>.Instance == null)
        {
            return;
        }

        UpdateFacebookButton();
    }

    private void ShowVersionSupported(bool supported)
    {
        _MainButtonParent.SetActive(supported);
        _DeprecatedButtonParent.SetActive(!supported);
        if (!supported)
        {
            // An analytics event is published each time the deprecated view is shown.
            SingletonBehaviour<AnalyticManager>.Instance.PublishEvent(AnalyticDescription.GetAnalyticKey(AnalyticDescription.AnalyticType.DEPRECATED_MESSAGE), null);
        }
    }

    private void ShowConnectionError()
    {
        _MainButtonParent.SetActive(false);
        _DeprecatedButtonParent.SetActive(false);

        _ConnectionErrorParent.SetActive(true);
        // The error text is set on the first UILabel found under the error panel, if there is one.
        UILabel message = _ConnectionErrorParent.GetComponentInChildren<UILabel>();

        if (message != null)
        {
            message.text = LocalisationController.Get("BOOT_CONNECTION_ERROR");
        }
    }
}
