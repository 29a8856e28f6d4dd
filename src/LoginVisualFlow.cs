/*
 * Drives the login dialogs from LoginManager's events. A login start blocks touches with
 * TouchCancelingOverlay and shows LoginSyncingUI, and the outcome replaces that window with
 * LoginFailUI, LoginSuccessUI, or nothing on cancel. Each replacement opens the next window from
 * the previous one's close callback. The overlay is closed only if this class opened it. When the
 * player chooses to play, OnContinueSelected is raised for listeners such as MainMenuUI and
 * LoginRequiredWindow.
 */
using System;
using UnityEngine;

[ScenePrefab]
public class LoginVisualFlow : DependableSingleton<LoginVisualFlow>
{
    /// <summary>
    /// Starts as an empty delegate, so invoking it with no subscribers does nothing.
    /// </summary>
    public Action OnContinueSelected = () => { };

    private bool _isActive;
    public bool IsLoginVisualFlowActve
    {
        get { return _isActive; }
    }
    private bool _didOpenTouchCancelingOverlay = false;

    protected override void Awake()
    {
        SingletonBehaviour<LoginManager>.Instance.OnLoginStart += OnLoginStarted;
        SingletonBehaviour<LoginManager>.Instance.OnLoginFail += HandleLoginFailed;
        SingletonBehaviour<LoginManager>.Instance.OnLoginCancelled += HandleLoginCancelled;
        SingletonBehaviour<LoginManager>.Instance.OnLoginSuccess += HandleLoginComplete;

        base.Awake();

        Ready();
    }

    private void OnLoginStarted()
    {
        // While a flow is already active, as on a retry from LoginFailUI, the overlay is left
        // alone and only the syncing window is shown again.
        if  (!_isActive)
        {
            _isActive = true;
            if (!UIWindow<TouchCancelingOverlay>.IsUIWindowOpen())
            {
                // Recorded so that PlayGame and CancelLogin close only an overlay this class
                // opened.
                _didOpenTouchCancelingOverlay = true;
                UIWindow<TouchCancelingOverlay>.OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack,a=>{},a=>{},()=>{});
            }
        }
        LoginSyncingUI.Show();
    }

    void HandleLoginFailed()
    {
        SingletonBehaviour<LoginSyncingUI>.Instance.Hide(() =>
        {
            // The fail window opens only after the syncing window has finished closing.
            LoginFailUI.Show(standardPlayCallback: LoginFailedPlayStandard, loginRetryCallback: RetryFacebookLogin);
        });
    }

    void HandleLoginCancelled()
    {
        SingletonBehaviour<LoginSyncingUI>.Instance.Hide(CancelLogin);
    }

    void HandleLoginComplete()
    {
        SingletonBehaviour<LoginSyncingUI>.Instance.Hide(()=>
        {
            LoginSuccessUI.Show(playGameCallback: PlayGame);
        }
        );
    }

    void RetryFacebookLogin()
    {
        // The next login starts only after the fail window has closed; its start event then
        // reopens the syncing window.
        SingletonBehaviour<LoginFailUI>.Instance.Hide(() => { SingletonBehaviour<LoginManager>.Instance.PerformFacebookLogin(); });
    }

    void LoginFailedPlayStandard()
    {
        SingletonBehaviour<LoginFailUI>.Instance.Hide(PlayGame);
    }

    void CancelLogin()
    {
        // _isActive and _didOpenTouchCancelingOverlay are reset here, so after a cancel the
        // next login start can open the overlay again.
        if(_didOpenTouchCancelingOverlay && UIWindow<TouchCancelingOverlay>.IsUIWindowOpen())
        {
            UIWindow<TouchCancelingOverlay>.CloseUIWindow();
        }
        _didOpenTouchCancelingOverlay = false;
        _isActive = false;
    }

    private void PlayGame()
    {
        if(_didOpenTouchCancelingOverlay)
        {
            UIWindow<TouchCancelingOverlay>.CloseUIWindow();
            _didOpenTouchCancelingOverlay = false;
        }

        _isActive = false;
        // Raised after the overlay is closed and the flow is marked inactive, so listeners see a
        // finished flow.
        OnContinueSelected();
    }

    /// <summary>
    /// Unsubscribes the handlers added in Awake, so a disabled flow stops reacting to login events.
    /// </summary>
    void OnDisable()
    {
        SingletonBehaviour<LoginManager>.Instance.OnLoginStart -= OnLoginStarted;
        SingletonBehaviour<LoginManager>.Instance.OnLoginFail -= HandleLoginFailed;
        SingletonBehaviour<LoginManager>.Instance.OnLoginCancelled -= HandleLoginCancelled;
        SingletonBehaviour<LoginManager>.Instance.OnLoginSuccess -= HandleLoginComplete;
    }
}
