/*
 * Login-success window whose play button closes the window and then runs the callback given to
 * Show; Show stores that callback on the singleton instance as the window opens.
 */
using System;
using UnityEngine;

[ScenePrefab]
public class LoginSuccessUI : UIWindow<LoginSuccessUI>
{
    public GameObject _PlayButton;
    private Action _playButtonClicked;

    public static void Show(Action playGameCallback)
    {
        OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, loginSuccessUI =>
        {
            SingletonBehaviour<LoginSuccessUI>.Instance.SetupWith(playGameCallback);
        }, a => { }, () => { });
    }

    void SetupWith(Action playGameCallback)
    {
        _playButtonClicked = playGameCallback;
    }

    public void Hide(Action windowClosedCallback)
    {
        if (IsUIWindowOpen())
        {
            WindowCloseCallback += windowClosedCallback;

            CloseUIWindow();
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // The play callback is passed as the close callback, so it runs only after the window has
        // finished closing.
        UIEventListener.Get(_PlayButton).onClick += go => Hide(HandlePlayButtonClicked);
    }

    void HandlePlayButtonClicked()
    {
        _playButtonClicked();
    }
}
