using System;
using UnityEngine;

/// <summary>
/// A small popup on the overlay stack telling the player that something needs a connection: one
/// message and one button, both given as localisation keys. The close action runs once the popup
/// has closed.
/// </summary>
public class NetworkErrorDialog : UIWindow<NetworkErrorDialog>
{
    public UILabel _MessageLabel;
    public UILabel _ButtonLabel;
    public GameObject _Button;

    public static void ShowWithMessageKey(string messageKey, string buttonKey, Action onClose)
    {
        // Only one error is shown at a time; a second request while it is up is dropped.
        if (UIWindow<NetworkErrorDialog>.IsUIWindowOpen())
        {
            return;
        }
        UIWindow<NetworkErrorDialog>.OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.OverlayWindowStack, delegate(object dialog)
        {
            ((NetworkErrorDialog)dialog).Setup(messageKey, buttonKey);
        }, delegate(object dialog)
        {
        }, onClose ?? delegate() { });
    }

    private void Setup(string messageKey, string buttonKey)
    {
        _MessageLabel.locaKey = messageKey;
        _ButtonLabel.locaKey = buttonKey;
        UIEventListener.Get(_Button).onClick = delegate(GameObject go)
        {
            ButtonPressed();
        };
    }

    private void ButtonPressed()
    {
        UIWindow<NetworkErrorDialog>.CloseUIWindow();
    }

    public override void AndroidBackButtonPressed()
    {
        ButtonPressed();
    }
}
