using System;
using UnityEngine;

/// <summary>
/// The message inbox window on the game stack: it shows how many messages are waiting (kept up to
/// date while it is open) and closes with its close button or the back key. Opening it counts as
/// the inbox having been viewed this session.
/// </summary>
public class MessageInboxUI : UIWindow<MessageInboxUI>
{
    public GameObject _CloseButton;
    // Its design-time text is the localisation key of the "n messages" line.
    public UILabel _MessageCountLabel;

    public static void Open(Action onClose)
    {
        if (UIWindow<MessageInboxUI>.IsUIWindowOpen())
        {
            return;
        }
        UIWindow<MessageInboxUI>.OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, delegate(object inbox)
        {
            ((MessageInboxUI)inbox).Setup();
        }, delegate(object inbox)
        {
        }, onClose ?? delegate() { });
    }

    private void Setup()
    {
        UIEventListener.Get(_CloseButton).onClick = delegate(GameObject go)
        {
            CloseButtonPressed();
        };
        if (SingletonBehaviour<MessageInboxManager>.Instance != null)
        {
            SingletonBehaviour<MessageInboxManager>.Instance.InboxViewedThisSession = true;
        }
        ShowMessageCount();
    }

    private void ShowMessageCount()
    {
        MessageInboxManager manager = SingletonBehaviour<MessageInboxManager>.Instance;
        _MessageCountLabel.FormatFromLocaKey(manager != null ? manager.NumberOfMessages : 0);
    }

    public override void OnWindowOpen()
    {
        MessageInboxManager.MessagesChanged += ShowMessageCount;
        base.OnWindowOpen();
    }

    public override void OnWindowClose()
    {
        MessageInboxManager.MessagesChanged -= ShowMessageCount;
        base.OnWindowClose();
    }

    private void CloseButtonPressed()
    {
        UIWindow<MessageInboxUI>.CloseUIWindow();
    }

    public override void AndroidBackButtonPressed()
    {
        CloseButtonPressed();
    }
}
