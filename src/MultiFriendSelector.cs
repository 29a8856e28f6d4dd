/*
 * Runs the window for choosing friends and sending them a request for currency or tickets. Awake
 * chains the friend data through a search filter and a playing-friends filter. Start adds a
 * locked-in filter and hands the result to the friend list and search box. ShowFor opens the
 * window and calls SetupWith, which sets the mode and its send action, clears selection and starts
 * loading. Locking in sends requests in batches: each response decides whether to send the next
 * batch or finish with analytics and the close callback.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ScenePrefab]
public class MultiFriendSelector : UIWindow<MultiFriendSelector>
{
    public enum Config
	{
		REQUEST_CURRENCY, //Jellybean mode
		REQUEST_TICKET, //Requests tickets from friends	
	}

	public MultiFriendSelectorProgressBar _ProgessBar;
	public MultiFriendSelectorSearch _SearchFieldInput;
	public MultiFriendSelectorFriendList _FriendList;
	
	public GameObject _Close;
	public GameObject _LockInFriends;
	public GameObject _SelectMultipleEntries;
	public GameObject _OfflineMessage;
	public GameObject _InviteButton;

	public UILabel _TitleLabel;
	public UILabel _ConfirmButtonLabel;	

	public UILabel _SelectMultipleLabel;
	
	public UISprite _SelectMultipleTick;

	[SerializeField] private ScreenClippedDraggablePanel _screenClippedDraggablePanel;

	/// <summary>
	/// These are static because ShowFor sets them before the window instance is set up.
	/// </summary>
	private static string LocationOpenedFrom {get; set;}
	private static System.Action CloseCompleteAction {get; set;}

	private Config _currentConfig;
	private System.Action<List<string>> _facebookSubmitAction;
	/// <summary>
	/// One-shot flag. When it is set, the next friend-list change ticks "select multiple" and
	/// selects friends.
	/// </summary>
	private bool _shouldSelectMultiple;
	private bool _isAutoShown;
	/// <summary>
	/// Running count of recipients across all batches, taken from each response's "to" list. It is
	/// reset in SetupWith.
	/// </summary>
	private int _totalFriendsSentTo;

	private MultiFriendSelectorModel _multiFriendSelectorModel;
	private SearchBoxModel _searchBoxModel;
	private SearchFilteredViewModel _searchFilteredViewModel;
	private PlayingFriendsFilterViewModel _playingFriendsViewModel;
	private bool _initialised;

	private UIButton _lockInFriendsButton;

	private System.Action _closeAction;

	public override bool ShouldUseBlur
	{
		get 
		{
			return DeviceManager.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE;
		}
	}

	/// <summary>
	/// Filter chain: the raw model feeds SearchFilteredViewModel, which feeds
	/// PlayingFriendsFilterViewModel. Start wraps that last stage.
	/// </summary>
	protected override void Awake() 
	{
    	UIEventListener.Get(_Close).onClick += OnCloseButtonSelected;
        UIEventListener.Get(_LockInFriends).onClick += OnLockInFriendsSelected;
        UIEventListener.Get(_SelectMultipleEntries).onClick += OnSelectMultipleEntriesSelected;
		UIEventListener.Get(_InviteButton).onClick += InviteButtonClicked;

		_searchBoxModel = new SearchBoxModel();

		_multiFriendSelectorModel = new MultiFriendSelectorModel();
		_multiFriendSelectorModel.LoadingStateChanged += OnLoadingStateChanged;
		_multiFriendSelectorModel.FriendListChangedAction += OnFriendsListChanged;
		_lockInFriendsButton = _LockInFriends.GetComponent<UIButton>();
		
		_searchFilteredViewModel = new SearchFilteredViewModel(_multiFriendSelectorModel, _searchBoxModel);
		_playingFriendsViewModel = new PlayingFriendsFilterViewModel(_searchFilteredViewModel);

		base.Awake();
	}

	private void InviteButtonClicked(GameObject go)
	{		
		// An empty remaining list means the response handler never starts a second batch. It goes
		// straight to analytics and the close callback.
		FacebookUtils.SendCurrencyToFriends(new string[]{}, true, "friends_selector", (FBResult result) => ParseFacebookResponse(result, new List<string>() ));
	}

	private void Start()
	{
		LockedInFriendsFilterViewModel lockedInFriendsFilterViewModel = new LockedInFriendsFilterViewModel(_playingFriendsViewModel);
		_FriendList.Initialise(lockedInFriendsFilterViewModel);

		_SearchFieldInput.Initialise(_searchBoxModel, _multiFriendSelectorModel);
	}

	protected override void Update()
	{
		base.Update();

		// Until loading completes, the lock-in button state is left alone. After that it is
		// enabled only while at least one friend is selected.
		if(_initialised)
		{
			bool friendsSelected = _FriendList.TotalSelectedFriends > 0;
			_lockInFriendsButton.isEnabled = friendsSelected;
		}
	}

	public static void ShowFor( Config mode, string locationOpenedFrom, System.Action closeAction = null )
	{
		// When not logged in, the window does not open and the close callback passed in is never
		// called.
		if(!LoginManager.Instance.IsLoggedIn)
		{
			Debug.LogWarningFormat("Cannot show MFS, not logged into Facebook");
			return;
		}

		// Defaults to a no-op, so the later calls to CloseCompleteAction need no null check.
		CloseCompleteAction = () => {};
		
		if(closeAction != null)
		{
			CloseCompleteAction = closeAction;
		}
		
		LocationOpenedFrom = locationOpenedFrom;

		// The first callback configures the opened instance. The last routes closing through
		// HandleWindowClose, which may still send requests.
		OpenUIWindow(WindowStackController.Instance.GameWindowStack,
					(settingsUI) => 
					{
						MultiFriendSelector.Instance.SetupWith(mode);
					},
					(arg) =>
					{
					},
					() =>
					{
						MultiFriendSelector.Instance.HandleWindowClose();
					}
		);
	}

	private void SetupWith( Config config )
	{
		Debug.LogWarning("############### SetupWith " + config);

		_currentConfig = config;
		// Cleared until the model reports LOADING_COMPLETE, so Update stops driving the lock-in
		// button during reload.
		_initialised = false;
		
		_OfflineMessage.SetActive(false);
		// Defaults to false. Only ticket mode turns this filter on, in ActivateRequestTicketsMode.
		_playingFriendsViewModel.ShouldFilterKeysAlreadyAccepted = false;
		
		_ProgessBar.Reset();
		// This subscription is made on every setup. OnProgressBarFull and HandleWindowClose remove
		// it again.
		_ProgessBar.ProgressBarFull += OnProgressBarFull;
		
		_ProgessBar.gameObject.SetActive(false);

		_multiFriendSelectorModel.DeselectFriends();
		
		_FriendList.Setup(_currentConfig);
		
		_totalFriendsSentTo = 0;
		// Each mode sets the title and picks the send action used later by SendRequests and
		// ParseFacebookResponse.
		switch(_currentConfig)
		{
			case Config.REQUEST_CURRENCY:
				ActivateRequestCurrencyMode();
			break;
			case Config.REQUEST_TICKET:
				ActivateRequestTicketsMode();
			break;
		}

		_multiFriendSelectorModel.RetrieveFriends();
		_searchBoxModel.SearchPattern = string.Empty;

		// The flag is set after RetrieveFriends, so the friend-list change that loading produces
		// auto-selects friends.
		_shouldSelectMultiple = true;
	}

    private void OnLoadingStateChanged(LoadingState loadingState) 
	{
		switch(loadingState)
		{
			case LoadingState.LOADING_COMPLETE:
				_SelectMultipleEntries.SetActive(true);
				_initialised = true;
				EnableUI();
			break;
            // On error the offline message is shown and the select-multiple and lock-in buttons
            // stop taking clicks.
            case LoadingState.LOADING_ERROR:
            	_OfflineMessage.SetActive(true);
				_SelectMultipleEntries.SetActive(false);
				DisableUI();
			break;
		}
	}

	private void EnableUI()
	{
		_SelectMultipleEntries.collider.enabled = true;
		_LockInFriends.collider.enabled = true;
	}

	private void DisableUI()
	{
		_SelectMultipleEntries.collider.enabled = false;
		_LockInFriends.collider.enabled = false;
	}

	private void OnFriendsListChanged()
	{
		if (_multiFriendSelectorModel.Friends == null) 
		{
			return;
		}

		// If enough friends are loaded, the label shows the select count. Otherwise it falls back
		// to the select-all key.
		if(_multiFriendSelectorModel.Friends.Count >= MultiFriendSelectorManager.Instance.MultiFriendSelectorSelectCount)
		{
			_SelectMultipleLabel.text = string.Format(SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey("MFS_SELECT_MULTIPLE"), MultiFriendSelectorManager.Instance.MultiFriendSelectorSelectCount);
		}
		else
		{
			_SelectMultipleLabel.locaKey = "MFS_SELECT_ALL";
		}

		// The flag is cleared before toggling, so the auto-select runs once per request.
		if(_shouldSelectMultiple)
		{
			_shouldSelectMultiple = false;
			ToggleMultipleFriends(true);
		}
	}

	/// <summary>
	/// Clears the selection, then reapplies whatever the tick currently shows.
	/// </summary>
	private void HandleModeSelectorChanged()
	{
		_multiFriendSelectorModel.DeselectFriends();
		ToggleMultipleFriends(_SelectMultipleTick.gameObject.activeSelf);
	}

	private void ActivateRequestCurrencyMode()
	{
		_TitleLabel.locaKey = "MFS_TITLE_ASK_FOR_JELLYBEANS";
		_ConfirmButtonLabel.locaKey = "MFS_BUTTON_SEND";
		_facebookSubmitAction = RequestCurrencyFromFriends;
		Debug.Log("_ProgessBar.Initialise");
	}

	private void ActivateRequestTicketsMode()
	{
		_TitleLabel.locaKey = "REQUEST_TICKET_LABEL";
		_ConfirmButtonLabel.locaKey = "MFS_BUTTON_SEND";
		_playingFriendsViewModel.ShouldFilterKeysAlreadyAccepted = true;
		_facebookSubmitAction = RequestTicketsFromFriends;
	}
	private void OnCloseButtonSelected(GameObject go)
	{
		CloseUIWindow();
	}

	public override void AndroidBackButtonPressed()
	{
		CloseUIWindow();
	}

	/// <summary>
	/// The bar raises this event on every frame while it is full. Unsubscribing first makes the
	/// window close only once.
	/// </summary>
	private void OnProgressBarFull()
	{
		_ProgessBar.ProgressBarFull -= OnProgressBarFull;
		CloseUIWindow();
	}

	/// <summary>
	/// Reads the selected ids and passes them to the mode's send action, which starts the batch
	/// chain. It then closes the window.
	/// </summary>
	private void SendRequests()
	{
		List<string> selectedFriends = _multiFriendSelectorModel.GetSelectedFacebookIds();
		
		Debug.Log("Sending requests to " + selectedFriends.ToCommaSeparatedString() );
		_facebookSubmitAction(selectedFriends);
		
		CloseUIWindow();
	}
	
	private void OnLockInFriendsSelected(GameObject go)
    {
		// Set before sending, so the next friend-list change reselects friends.
		_shouldSelectMultiple = true;

		_multiFriendSelectorModel.LockInSelectedFriends();

		SendRequests();
    }

    private void OnSelectMultipleEntriesSelected(GameObject go)
    {
		bool selectMultiple = !_SelectMultipleTick.gameObject.activeSelf;

		// When selecting while search text is present, the search is cleared instead. The pending
		// flag then does the select on the next friend-list change.
		if(!_SearchFieldInput.InputIsNullOrEmpty && selectMultiple)
		{
			_shouldSelectMultiple = true;
			_SearchFieldInput.Reset();
		}
		else
		{
			ToggleMultipleFriends(selectMultiple);
		}
    }

    private void ToggleMultipleFriends(bool selectMultiple)
    {
		_SelectMultipleTick.gameObject.SetActive(selectMultiple);

		if(selectMultiple)
		{
			_multiFriendSelectorModel.SelectMultipleFriends();
		}
		else
		{
			_multiFriendSelectorModel.DeselectFriends();
		}
    }

    private void RequestCurrencyFromFriends(List<string> friends)
    {
		// The list is split into the batch sent now and the rest. The rest is carried into the
		// response handler, which sends the next batch.
		List<string> friendsToSendTo = MultiFriendSelectorUtils.GetFriendsToSendTo(friends);
		List<string> remainingFriends = MultiFriendSelectorUtils.GetRemainingFriendsToSendTo(friends);

        FacebookUtils.RequestCurrencyFromFriends(friendsToSendTo.ToArray(), "friends_selector", (FBResult result) => ParseFacebookResponse(result, remainingFriends));
    }

	private void RequestTicketsFromFriends(List<string> friends)
	{
		List<string> friendsToSendTo = MultiFriendSelectorUtils.GetFriendsToSendTo(friends);
		List<string> remainingFriends = MultiFriendSelectorUtils.GetRemainingFriendsToSendTo(friends);
        
		FacebookUtils.RequestTicketsFromFriends(friendsToSendTo.ToArray(), "friends_selector", (FBResult result) => ParseFacebookResponse(result, remainingFriends));
    }

    private void ParseFacebookResponse(FBResult result, List<string> friends)
    {
		// The response text is parsed as JSON. A "request" key marks a sent request, and its "to"
		// list gives the recipients of this batch.
		Dictionary<string, object> data = (Dictionary<string, object>)MiniJSON.Json.Deserialize(result.Text);
		bool requestSent = data.ContainsKey("request");

		if(requestSent)
    	{
			System.Collections.IList indivReq = (System.Collections.IList) data["to"];
			_totalFriendsSentTo += indivReq.Count;
		}

		// Another batch is sent only after a sent request, while friends remain and the total is a
		// whole multiple of the select count, e.g. count 50, 50 sent with 20 left sends again; a
		// cancelled or short batch means something was not sent, so it stops and records the total.
		if(requestSent && friends.Count > 0 && _totalFriendsSentTo % MultiFriendSelectorManager.Instance.MultiFriendSelectorSelectCount == 0)
		{
			_facebookSubmitAction(friends);
		}
		else
		{
			// Final step of the chain. It runs once the batches stop, reports the total sent and
			// calls the close callback.
			AnalyticManager.Instance.SendMultiFriendSelectorEvent(_currentConfig, "send", string.Empty, _totalFriendsSentTo, MultiFriendSelectorModeSelector.ModeSelection.MOSHLING_FRIENDS);
			CloseCompleteAction();
		}		
    }

    private void HandleWindowClose()
    {
		MultiFriendSelectorManager.Instance.ResetMultiFriendSelectorAutoShow();
							
		_ProgessBar.ProgressBarFull -= OnProgressBarFull;
		// If friends are locked in and a mode is set, closing still sends their requests.
		// Otherwise the close callback runs directly.
		if(_ProgessBar.TotalLockedInFriends > 0 && _facebookSubmitAction != null)
		{
			SendRequests();
		}
		else
		{
			CloseCompleteAction();
		}
	}
	
	public override void OnWindowOpen()
	{
		base.OnWindowOpen();

		_SearchFieldInput.Reset();	
		
		// With a transition, clipping waits until the open animation ends.
		if(_useTransition)
		{
			SetupTransition(_TransitionInAnim, ClipDraggablePanel);	
		}
		else
		{
			ClipDraggablePanel();
		}
		
		AnalyticManager.Instance.SendMultiFriendSelectorEvent(_currentConfig, "view", string.Empty, 0, MultiFriendSelectorModeSelector.ModeSelection.MOSHLING_FRIENDS);
	}

	//For landscape mode, the bottom area is clipped and a view is overlayed over it. So the 
	//y position of the draggable area within the MFS needs to be adjusted so the entries are above the overlay
	private void ClipDraggablePanel()
	{
		// Only landscape devices with an assigned panel are adjusted.
		if(_screenClippedDraggablePanel == null || DeviceManager.Instance.Orientation != DeviceManager.OrientationType.LANDSCAPE)
		{
			return;
		}

		// The height passed on is the top bar's height plus a fixed 130.
		float heightToViewPortBottom = TopBarWindow.GetBarHeight() + 130f ; 

		_screenClippedDraggablePanel.AdjustDragpanelForCamera(WindowStackController.Instance._FocusedCamera, heightToViewPortBottom);
	}
	
	public override void OnWindowClose()
	{
		base.OnWindowClose();
		// Reports the opening location and the number of locked-in friends at close.
		AnalyticManager.Instance.SendMultiFriendSelectorEvent(_currentConfig, "closed", LocationOpenedFrom, _ProgessBar.TotalLockedInFriends, MultiFriendSelectorModeSelector.ModeSelection.MOSHLING_FRIENDS);
	}
}
