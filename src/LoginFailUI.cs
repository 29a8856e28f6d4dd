/*
 * Login-failed window that offers to retry the login or play without it. Show opens it on the game
 * window stack and stores both callbacks, and the buttons then invoke these directly without
 * closing the window.
 */
using System;
using UnityEngine;

[ScenePrefab]
public class LoginFailUI : UIWindow<LoginFailUI>
{
    public GameObject _RetryLoginButton;
    public GameObject _PlayStandardButton;

    private Action _loginRetryCallback;
    private Action _standardPlayCallback;

    public static void Show(Action standardPlayCallback, Action loginRetryCallback)
    {
        OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, loginFailUI =>
        {
            SingletonBehaviour<LoginFailUI>.Instance.SetupWith(standardPlayCallback, loginRetryCallback);
        }, a => { }, () => { });
    }

    void SetupWith(Action standardPlayCallback, Action loginRetryCallback)
    {
        _standardPlayCallback = standardPlayCallback;
        _loginRetryCallback = loginRetryCallback;
    }

    public void Hide(Action windowClosedCallback)
    {
        if (IsUIWindowOpen())
        {
            // The callback is added with +=, so callbacks from repeated Hide calls made while the
            // window is open all run when it closes; if the window is already closed, the callback
            // is dropped.
            WindowCloseCallback += windowClosedCallback;

            CloseUIWindow();
        }
    }

    public override void AndroidBackButtonPressed()
    {
        CloseUIWindow();

        // Also closes the touch-canceling overlay, which LoginVisualFlow opens when a login
        // starts.
        if (UIWindow<TouchCancelingOverlay>.IsUIWindowOpen())
        {
            UIWindow<TouchCancelingOverlay>.CloseUIWindow();
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Assigning onClick replaces any handlers already on these buttons.
        UIEventListener.Get(_PlayStandardButton).onClick = (go) => { _standardPlayCallback(); };
        UIEventListener.Get(_RetryLoginButton).onClick = (go) => { _loginRetryCallback(); };
    }
}
