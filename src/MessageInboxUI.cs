using System;
using System.Collections.Generic;
using System.Linq;
using Match3;
using UnityEngine;

/// <summary>
/// The message inbox window on the game stack: it shows how many messages are waiting (kept up to
/// date while it is open) and closes with its close button or the back key. Opening it counts as
/// the inbox having been viewed this session. Each category with entries (MessageInboxCategory)
/// gets one entry view, in Priority order: friends' gifts and requests a multiple-entries view,
/// invite rewards the chest view, the rest a system-message view; accepting removes the view.
/// </summary>
public class MessageInboxUI : UIWindow<MessageInboxUI>
{
    public GameObject _CloseButton;
    // Its design-time text is the localisation key of the "n messages" line.
    public UILabel _MessageCountLabel;
    // The entry views of the window's prefab: each shown category gets a copy under _EntriesParent.
    public MessageInboxMultipleEntriesView _FriendEntriesView;
    public MessageInboxChestView _ChestView;
    public MessageInboxSystemMessageView _SystemMessageView;
    public GameObject _EntriesParent;

    private readonly List<GameObject> _entryViews = new List<GameObject>();

    public static void Open(Action onClose)
    {
        if (UIWindow<MessageInboxUI>.IsUIWindowOpen())
        {
            return;
        }
        UIWindow<MessageInboxUI>.OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, delegate(object inbox)
        {
        }, delegate(object inbox)
        {
            // Once open (active), so the entries find their profile pictures.
            ((MessageInboxUI)inbox).Setup();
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
        ShowEntries();
    }

    private static IEnumerable<IMessageInboxData> Categories()
    {
        return new IMessageInboxData[]
        {
            new FacebookLoginInboxData(), new InviteFriendsSystemMessageInboxData(), new RequestWritePermissionsInboxData(),
            new RewardDiamondsMessageInboxData(), new RewardJellybeansMessageInboxData(), new SalesUpdatedMessageInboxData(),
            new RewardInvitedFriendsMessageInboxData(), new SoftCurrenyReceivedMessageInboxData(), new SoftCurrenyRequestedMessageInboxData(),
            new TicketReceivedMessageInboxData(), new TicketRequestedMessageInboxData(), new SendCurrencyFakeInboxData(),
            new RequestCurrencyFakeInboxData()
        }.OrderBy(category => category.Priority, StringComparer.Ordinal);
    }

    private void ShowEntries()
    {
        _FriendEntriesView.gameObject.SetActive(false);
        _ChestView.gameObject.SetActive(false);
        _SystemMessageView.gameObject.SetActive(false);
        foreach (GameObject view in _entryViews)
        {
            Destroy(view);
        }
        _entryViews.Clear();
        if (SingletonBehaviour<MessageInboxManager>.Instance == null)
        {
            return;
        }
        foreach (IMessageInboxData category in Categories())
        {
            MessageInboxCategory.CreateRequest(category, AddEntryView);
        }
    }

    private void AddEntryView(IMessageInboxData category)
    {
        switch (category.RequestType)
        {
            case FacebookUtils.RequestType.GIFT_CURRENCY:
            case FacebookUtils.RequestType.REQUEST_CURRENCY:
            case FacebookUtils.RequestType.GIFT_TICKET:
            case FacebookUtils.RequestType.REQUEST_TICKETS:
            case FacebookUtils.RequestType.FAKE_GIFT_CURRENCY:
            case FacebookUtils.RequestType.FAKE_REQUEST_CURRENCY:
                MessageInboxMultipleEntriesView friends = NewEntryView(_FriendEntriesView);
                friends.Init(category, () => { }, () => RemoveEntryView(friends.gameObject));
                break;
            case FacebookUtils.RequestType.REWARD_INVITES:
                MessageInboxChestView chest = NewEntryView(_ChestView);
                chest.Init(category, () => { }, () => RemoveEntryView(chest.gameObject));
                break;
            default:
                MessageInboxSystemMessageView system = NewEntryView(_SystemMessageView);
                system.Init(category, () => { }, () => RemoveEntryView(system.gameObject));
                break;
        }
    }

    private T NewEntryView<T>(T template) where T : Component
    {
        T view = (T)Instantiate(template);
        view.transform.parent = _EntriesParent.transform;
        view.gameObject.SetActive(true);
        _entryViews.Add(view.gameObject);
        return view;
    }

    private void RemoveEntryView(GameObject view)
    {
        _entryViews.Remove(view);
        Destroy(view);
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
