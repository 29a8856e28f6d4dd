/*
 * Asks the player to log in before an action. Setup shows a localised message and wires the close
 * and login buttons, and DoLogin starts the login. The requested action is kept and run from
 * LoginCompleted, which LoginVisualFlow's OnContinueSelected triggers once its flow ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Dependency(typeof(LoginVisualFlow))]
public class LoginRequiredWindow : UIWindow<LoginRequiredWindow>
{
    public UILabel _MessageLabel;
    public List<GameObject> _CloseButtons;
    public GameObject _LoginButton;
    Action _loggedInCallback;

    protected override void Awake()
    {
        // The handler is subscribed once per instance, so it can still fire after this window has
        // closed.
        SingletonBehaviour<LoginVisualFlow>.Instance.OnContinueSelected += LoginCompleted;
        base.Awake();
    }

    public static void ShowWithMessage(string message, Action userLoggedInAction)
    {
        OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, loginRequiredWindow => {
            (loginRequiredWindow as LoginRequiredWindow).Setup(message, userLoggedInAction);
        }, a => { }, () => { });
    }

    public void Setup(string message, Action userLoggedInAction)
    {
        _loggedInCallback = userLoggedInAction;

        _MessageLabel.FormatFromLocaKey(message);

        foreach(GameObject go in _CloseButtons)
        {
            // Assigning onClick, rather than adding, keeps repeated Setup calls from stacking
            // handlers.
            UIEventListener.Get(go).onClick = (go2) => JustCloseWindow();
            go.GetComponent<BoxCollider>().enabled = true;
        }

        UIEventListener.Get(_LoginButton).onClick = (go) => DoLogin();
        _LoginButton.GetComponent<BoxCollider>().enabled = true;
    }

    private void DoLogin()
    {
        CloseUIWindow();
        SingletonBehaviour<LoginManager>.Instance.PerformFacebookLogin();
    }

    public override void AndroidBackButtonPressed()
    {
        CloseUIWindow();
    }

    private void JustCloseWindow()
    {
        CloseUIWindow();
    }

    void LoginCompleted()
    {
        // The action runs only if the flow ended with a logged-in user; for example, choosing
        // standard play after a failed login drops it. It is cleared either way, so it runs at
        // most once.
        if(_loggedInCallback != null && SingletonBehaviour<LoginManager>.Instance.IsLoggedIn)
        {
            _loggedInCallback();
        }

        _loggedInCallback = null;
    }
}
