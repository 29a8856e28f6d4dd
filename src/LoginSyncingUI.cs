/*
 * Shows a spinning indicator while login is in progress and, after a delay, a cancel button. Show
 * sets the logging-in message and hides the cancel button before opening, then PostOpen starts the
 * delay. Pressing cancel switches to the cancelling message and asks LoginManager to cancel, while
 * LoginVisualFlow closes the window through Hide.
 */
using System;
using System.Collections;
using UnityEngine;

[ScenePrefab]
public class LoginSyncingUI : UIWindow<LoginSyncingUI>
{
    public UISprite _SpinnerSprite;
    public UIEventListener _CancelButton;
    public UILabel _Message;
    public float _TimeToShowCancelButton;

    private float _lastUpdateTime;

    protected override void Awake()
    {
        _CancelButton.onClick += go => CancelButtonPressed();
        base.Awake();
    }

    public static void Show()
    {
        OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack,
            loginSyncingUI => { SingletonBehaviour<LoginSyncingUI>.Instance.ShowLoggingIn(); }, 
            loginSyncingUI => SingletonBehaviour<LoginSyncingUI>.Instance.PostOpen(),
            () => { });
    }

    void ShowLoggingIn()
    {
        _Message.locaKey = "LOG_IN_LOGGING_IN";
        // The button is hidden on every Show, so a button revealed during an earlier showing does
        // not appear straight away.
        _CancelButton.gameObject.SetActive (false);
    }

    void PostOpen()
    {
        StartCoroutine(WaitAndShowCancelButton());
    }

    IEnumerator WaitAndShowCancelButton()
    {
        // WaitForSeconds uses scaled game time, unlike the spinner below.
        yield return new WaitForSeconds(_TimeToShowCancelButton);
        _CancelButton.gameObject.SetActive(true);
    }

    void ShowCancelling()
    {
        _Message.locaKey = "LOG_IN_CANCELLING";
        _CancelButton.gameObject.SetActive (false);
    }

    void CancelButtonPressed()
    {
        ShowCancelling();
        SingletonBehaviour<LoginManager>.Instance.CancelLogin();
    }

    public void Hide(Action windowClosedCallback)
    {
        if (IsUIWindowOpen())
        {
            WindowCloseCallback += windowClosedCallback;
            CloseUIWindow();
        }
    }

    protected override void Update()
    {
        base.Update();

        // Using real time since the last frame keeps the spinner turning at 40 degrees per second
        // even when Time.timeScale is changed or zero.
        float deltaTime = Time.realtimeSinceStartup - _lastUpdateTime;
        _lastUpdateTime = Time.realtimeSinceStartup;

        _SpinnerSprite.transform.Rotate(Vector3.back, 40f * deltaTime);
    }
}
