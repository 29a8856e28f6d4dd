/*
 * Shows a window for choosing Facebook friends who are not yet playing and sending each one an
 * invite message, with analytics for view, click, success, cancel and close. Awake builds a chain
 * of models: the search box model and the friend selector model feed a search-filtered view model,
 * and a non-playing-friends filter wraps that. Start then gives the outer filter to the friend
 * list and the two inner models to the search field. ShowFor stores the opening location and close
 * callback in static properties before the window opens, and Setup then clears selection and
 * search and starts a friend fetch. A click opens one Facebook message at a time, and its result
 * decides whether the friend is recorded and the entry's invite button hidden.
 */
using Facebook;
using MiniJSON;
using System.Collections.Generic;
using UnityEngine;

[ScenePrefab]
public class InviteFriendsView : UIWindow<InviteFriendsView>
{
	public MultiFriendSelectorSearch _SearchFieldInput;

	public MultiFriendSelectorFriendList _FriendList;

	public GameObject _Close;

	public GameObject _OfflineMessage;

	private MultiFriendSelectorModel _multiFriendSelectorModel;

	private SearchBoxModel _searchBoxModel;

	private SearchFilteredViewModel _searchFilteredViewModel;

	private NonPlayingFriendsFilterViewModel _nonPlayingFriendsViewModel;

	private System.Action _closeAction;

	[SerializeField]
	private ScreenClippedDraggablePanel _screenClippedDraggablePanel;

	/// <summary>
	/// True while a message dialog opened by OnEntryClicked is up, so further clicks start no
	/// second dialog until OnFacebookMessageClosed clears it.
	/// </summary>
	private bool _showingFacebookPopUp;

	private InviteFriendsEntry _selectedFriend;

	/// <summary>
	/// Limit on how many ids are kept in the inbox manager's invited list. Once it holds this many,
	/// successful invites are still reported and shown, but no id is added.
	/// </summary>
	public int MaxInvites = 100;

	/// <summary>
	/// Static so ShowFor can set it before the window instance is set up. It labels every analytics
	/// event except the view event.
	/// </summary>
	private static string LocationOpenedFrom
	{
		get;
		set;
	}

	private static System.Action CloseCompleteAction
	{
		get;
		set;
	}

	public override bool ShouldUseBlur
	{
		get
		{
			return SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE;
		}
	}

	protected override void Awake()
	{
		UIEventListener.Get(_Close).onClick += OnCloseButtonSelected;
		_searchBoxModel = new SearchBoxModel();
		_multiFriendSelectorModel = new MultiFriendSelectorModel();
		_multiFriendSelectorModel.LoadingStateChanged += OnLoadingStateChanged;
		// Order matters: the filtered view needs both models, and the non-playing filter wraps the
		// filtered view, so the friend list gets search and non-playing filtering together.
		_searchFilteredViewModel = new SearchFilteredViewModel(_multiFriendSelectorModel, _searchBoxModel);
		_nonPlayingFriendsViewModel = new NonPlayingFriendsFilterViewModel(_searchFilteredViewModel);
		base.Awake();
	}

	private void Start()
	{
		_FriendList.Initialise(_nonPlayingFriendsViewModel);
		_SearchFieldInput.Initialise(_searchBoxModel, _multiFriendSelectorModel);
	}

	public static void ShowFor(string locationOpenedFrom, System.Action closeAction = null)
	{
		if (!SingletonBehaviour<LoginManager>.Instance.IsLoggedIn)
		{
			Debug.LogWarningFormat("Cannot show Invite Friends, not logged into Facebook");
		}
		else
		{
			// Reset to a no-op on each opening so a callback from an earlier opening never runs,
			// and HandleWindowClose can call it without a null check.
			CloseCompleteAction = delegate
			{
			};
			if (closeAction != null)
			{
				CloseCompleteAction = closeAction;
			}
			LocationOpenedFrom = locationOpenedFrom;
			UIWindow<InviteFriendsView>.OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, delegate (object settingsUI)
			{
				SingletonBehaviour<InviteFriendsView>.Instance.Setup();
			}, delegate
			{
			}, delegate
			{
				SingletonBehaviour<InviteFriendsView>.Instance.HandleWindowClose();
			});
		}
	}

	private void Setup()
	{
		// Hidden here and shown again only by OnLoadingStateChanged on LOADING_ERROR. Other
		// loading states leave it unchanged.
		_OfflineMessage.SetActive(false);
		_multiFriendSelectorModel.DeselectFriends();
		_multiFriendSelectorModel.RetrieveFriends();
		// Clears any leftover search text so the newly fetched list starts unfiltered.
		_searchBoxModel.SearchPattern = string.Empty;
	}

	private void OnLoadingStateChanged(LoadingState loadingState)
	{
		switch (loadingState)
		{
		case LoadingState.LOADING_ERROR:
			_OfflineMessage.SetActive(true);
			break;
		}
	}

	private void OnCloseButtonSelected(GameObject go)
	{
		UIWindow<InviteFriendsView>.CloseUIWindow();
	}

	public override void AndroidBackButtonPressed()
	{
		UIWindow<InviteFriendsView>.CloseUIWindow();
	}

	public void OnEntryClicked(InviteFriendsEntry friendEntry)
	{
		_selectedFriend = friendEntry;
		if (!_showingFacebookPopUp)
		{
			string facebookId = friendEntry.Friend.FriendData.facebookId;
			SingletonBehaviour<AnalyticManager>.Instance.SendInviteForDiamondsEvent("invite-clicked", LocationOpenedFrom, facebookId);
			_showingFacebookPopUp = true;
			string facebookTitle = LocalisationController.Get("INVITE_FOR_DIAMONDS_FB_POST_TITLE");
			string facebookMessage = LocalisationController.Get("INVITE_FOR_DIAMONDS_FB_POST_MESSAGE");
			string facebookCaption = string.Format(LocalisationController.Get("INVITE_FOR_DIAMONDS_FB_POST_CAPTION"), SingletonBehaviour<PlayerData>.Instance.PlayerName);
			string link = "https://app.example/invite";
			string picture = "http://statics.example/DiamondChestInvite.png";
			FacebookUtils.SendMessageToUsers(facebookTitle, facebookMessage, facebookCaption, facebookId, picture, link, null, delegate(FBResult result)
			{
				OnFacebookMessageClosed(result.Text, facebookId);
			});
		}
	}

	private void OnFacebookMessageClosed(string result, string friendId)
	{
		if (result != null)
		{
			// The result text is read as a JSON object. A "cancelled" key marks a dismissed
			// dialog, and any other object counts as a sent invite. A null result skips analytics
			// and bookkeeping but still clears the pop-up flag below.
			Dictionary<string, object> dictionary = (Dictionary<string, object>)Json.Deserialize(result);
			if (!dictionary.ContainsKey("cancelled"))
			{
				SingletonBehaviour<AnalyticManager>.Instance.SendInviteForDiamondsEvent("invite-succeeded", LocationOpenedFrom, friendId);
				// Example: with MaxInvites 100 and 100 ids already stored, no id is added, yet the
				// entry's button is still hidden and the sent confirmation still opens.
				if (SingletonBehaviour<MessageInboxManager>.Instance.FriendsInvitedForDiamonds.Count < MaxInvites)
				{
					SingletonBehaviour<MessageInboxManager>.Instance.FriendsInvitedForDiamonds.Add(_selectedFriend.Friend.FriendData.facebookId);
				}
				_selectedFriend.HideInviteButton();
				InvitationSent.SetupAndOpen();
			}
			else
			{
				SingletonBehaviour<AnalyticManager>.Instance.SendInviteForDiamondsEvent("invite-cancelled", LocationOpenedFrom, friendId);
			}
		}
		_showingFacebookPopUp = false;
	}

	private void HandleWindowClose()
	{
		CloseCompleteAction();
	}

	public override void OnWindowOpen()
	{
		base.OnWindowOpen();
		_SearchFieldInput.Reset();
		if (_useTransition)
		{
			// With a transition, clipping is passed to SetupTransition along with the intro
			// animation. Without one, it runs at once.
			SetupTransition(_TransitionInAnim, ClipDraggablePanel);
		}
		else
		{
			ClipDraggablePanel();
		}
		SingletonBehaviour<AnalyticManager>.Instance.SendInviteForDiamondsEvent("view", string.Empty, string.Empty);
	}

	private void ClipDraggablePanel()
	{
		if (!(_screenClippedDraggablePanel == null) && SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.PORTRAIT)
		{
			float barHeight = TopBarWindow.GetBarHeight();
			_screenClippedDraggablePanel.AdjustDragpanelForCamera(SingletonBehaviour<WindowStackController>.Instance._FocusedCamera, barHeight);
		}
	}

	public override void OnWindowClose()
	{
		base.OnWindowClose();
		SingletonBehaviour<AnalyticManager>.Instance.SendInviteForDiamondsEvent("closed", LocationOpenedFrom, string.Empty);
	}
}
