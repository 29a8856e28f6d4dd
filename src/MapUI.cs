/*
 * Runs the map screen's button bar. Awake hooks click handlers onto whichever button objects are
 * assigned and subscribes to the inbox-changed and new-current-level events, and OnDestroy removes
 * both subscriptions. SetupForMetaMap and SetupForAreaMap refresh the progress-gated buttons and
 * then swap which of two root objects is active. Update runs every frame to show or hide the
 * inbox, invite and login buttons by login state and to redraw the message badge. Several click
 * handlers do nothing while a scene is loading or the map can't be interacted with.
 */
using UnityEngine;

public class MapUI : MonoBehaviour
{
	public GameObject _WorldMapButton;

	public GameObject _FacebookLoginButton;

	public GameObject _InviteFriendsButton;

	public GameObject _MoshlingCollectionButton;

	public GameObject _MessageInboxButton;

	public GameObject _MessageNotification;

	public GameObject _SettingsButton;
    
    public GameObject _SalesButton;

    public GameObject _SalesNotification;

	public UILabel _MessageNumberLabel;

	public UILabel _SalesNumberLabel;

	public UISprite _SingleDigitBacking;

	public UISprite _DoubleDigitBacking;
	
	public GameObject _MetaMapRoot;
	public GameObject _AreaMapRoot;
	public UILabel _AreaMapStarsCurrentCountLabel;
	public UILabel _AreaMapStarsMaxCountLabel;
	public UILabel _MetaMapStarsCurrentCountLabel;
	public UILabel _MetaMapStarsMaxCountLabel;

	private enum VisualState
	{
		META_MAP,
		AREA_MAP,
	}
	
	/// <summary>
	/// Last state passed to SetVisualState; only its own switch reads it.
	/// </summary>
	private VisualState _visualState;

	/// <summary>
	/// Set by UpdateNotificationBadge to whether the inbox holds at least one message; it drives
	/// the badge and the digit backings.
	/// </summary>
	private bool _shouldMessageNotificationBeShown;

	/// <summary>
	/// Each hook is guarded by a null check, so a prefab that leaves a button unassigned still
	/// loads. The invite button starts hidden and the login button shown; Update then sets both
	/// from the login state every frame.
	/// </summary>
	protected void Awake()
	{
		if (_WorldMapButton != null)
		{
			UIEventListener.Get(_WorldMapButton).onClick += WorldMapButtonPressed;
		}

		if (_InviteFriendsButton != null)
		{
			_InviteFriendsButton.SetActive(false);
			UIEventListener.Get(_InviteFriendsButton).onClick += ShowInviteFriends;
		}

		if (_FacebookLoginButton != null)
		{
			_FacebookLoginButton.SetActive(true);
			UIEventListener.Get(_FacebookLoginButton).onClick += PerformFacebookLogin;
		}

		if (_MoshlingCollectionButton != null)
		{
			UIEventListener.Get(_MoshlingCollectionButton).onClick += MoshlingCollectionButtonPressed;
		}

		if (_SettingsButton != null)
		{
			UIEventListener.Get(_SettingsButton).onClick += SettingsButtonPressed;
		}

		if (MapProgressController.Instance != null)
		{
			// A new current level can unlock buttons, so the progress-gated buttons are checked
			// again.
			MapProgressController.Instance.OnNewCurrentLevel += UpdateProgressLockedButtons;
		}

		// For the message inbox notification indicator
		if (_MessageInboxButton != null)
		{
			UIEventListener.Get(_MessageInboxButton).onClick += MessageInboxButtonPressed;

			// The number of messages changed event will never fire if the first message in the inbox came
			// from receiving a Push Notification while this app was closed.
			UpdateNotificationBadge();
		}

		// For the Sales Screen notification indicator
		if (_SalesButton != null)
		{
			UIEventListener.Get(_SalesButton).onClick += OnSalesButtonClicked;
		}

		// The event is static and would keep this object's handler after destruction, which is why
		// OnDestroy removes it.
		MessageInboxManager.MessagesChanged += UpdateNotificationBadge;
	}

	private void OnDestroy()
	{
		MessageInboxManager.MessagesChanged -= UpdateNotificationBadge;

		if (MapProgressController.Instance != null)
		{
			MapProgressController.Instance.OnNewCurrentLevel -= UpdateProgressLockedButtons;
		}
	}

	public void SetupForMetaMap()
	{
		SetVisualState(VisualState.META_MAP);
	}
	
	public void SetupForAreaMap()
	{
		SetVisualState(VisualState.AREA_MAP);
	}

	/// <summary>
	/// The buttons are refreshed first, then exactly one of the two roots is activated, skipping
	/// any root that is unassigned.
	/// </summary>
	private void SetVisualState(VisualState visualState)
	{
		UpdateProgressLockedButtons();

		_visualState = visualState;
		switch (_visualState)
		{
			case VisualState.AREA_MAP:
				if (_MetaMapRoot != null)
				{
					_MetaMapRoot.SetActive(false);
				}
				if (_AreaMapRoot != null)
				{
					_AreaMapRoot.SetActive(true);
				}
				break;
			case VisualState.META_MAP:
				if (_MetaMapRoot != null)
				{
					_MetaMapRoot.SetActive(true);
				}
				if (_AreaMapRoot != null)
				{
					_AreaMapRoot.SetActive(false);
				}
				break;
		}
	}
	
	private void UpdateProgressLockedButtons()
	{
		if (_MoshlingCollectionButton != null)
		{
			// With no PlayerData instance the collection button is shown; otherwise it appears
			// only once level "001" is completed.
			bool	hasAccess	= PlayerData.Instance ? PlayerData.Instance.LevelCompleted("001") : true;
			_MoshlingCollectionButton.SetActive(hasAccess);
		}

		if (_WorldMapButton != null)
		{
			_WorldMapButton.SetActive(MapProgressController.Instance.HasAccessToWorldMap);
		}

		// Handle Sales Button
		if (_SalesButton != null)
		{
			// Only _SalesButton is null-checked, so the sales notification and number label must
			// be assigned whenever it is.
			bool hasAccess = PlayerData.Instance.LevelCompleted(SaleScreenManager.Instance.SaleInfo.LevelToUnlockSalesShop);
			_SalesButton.SetActive(hasAccess);
			_SalesNotification.SetActive(SaleScreenManager.Instance.SaleInfo.HasNewSales);
			_SalesNumberLabel.FormatFromLocaKey(SaleScreenManager.Instance.SaleInfo.NumberOfUnseenSales);
		}
	}

	/// <summary>
	/// With 7 messages the badge shows the single-digit backing; with 12 it shows the double-digit
	/// backing. With 0 the badge is hidden and the backings and label keep their previous state.
	/// </summary>
	private void UpdateNotificationBadge()
	{
		int numberOfMessages = MessageInboxManager.Instance.NumberOfMessages;
		_shouldMessageNotificationBeShown = numberOfMessages > 0;

		_MessageNotification.SetActive(_shouldMessageNotificationBeShown);
		
		if (_shouldMessageNotificationBeShown)
		{
			_SingleDigitBacking.gameObject.SetActive(numberOfMessages < 10);
			_DoubleDigitBacking.gameObject.SetActive(numberOfMessages >= 10);
			
			_MessageNumberLabel.FormatFromLocaKey(numberOfMessages);
		}
	}

	private void MessageInboxButtonPressed(GameObject go)
	{
		// Clicks are ignored while the TouchCancelingOverlay window is open, as it is during the
		// treehouse transition.
		if (!UIWindow<TouchCancelingOverlay>.IsUIWindowOpen())
		{
            GA.API.Design.NewEvent("map:inbox_button_pressed");
			MessageInboxUI.Open(null);
		}
	}

	private void SettingsButtonPressed(GameObject g)
	{
		// Only the "Game" and "Editor" scenes get the in-game settings; every other scene gets the
		// map mode.
		if (Application.loadedLevelName == "Game" || Application.loadedLevelName == "Editor")
		{
			SettingsUI.ShowFor(SettingsUI.ShowMode.InGame);
		}
		else
		{
			SettingsUI.ShowFor(SettingsUI.ShowMode.InMap);
		}
	}

	private void WorldMapButtonPressed(GameObject g)
	{
		// The press is ignored when there is no map area, the map can't be interacted with, or a
		// scene is already loading.
		if (MapArea.Instance == null || !MapArea.Instance.CanBeInteractedWith || SceneLoader.Instance.IsLoadingScene)
		{
			return;
		}
		
		// Any orientation other than portrait loads the landscape world map.
		string WorldMap = DeviceManager.Instance.Orientation == DeviceManager.OrientationType.PORTRAIT ? "WorldMap_Portrait" : "WorldMap_Landscape";
		SoundManager.Instance.PlaySound(SoundManager.SoundType.UI_SELECT);
		SceneLoader.Instance.DownloadAndLoadScene(WorldMap, true, delegate
		{
		});
	}

	private void PerformFacebookLogin(GameObject g)
	{
		// The level popup and map highlights are cleared before login starts.
		if (MapLevelPortraitPopup.IsUIWindowOpen())
		{
			MapLevelPortraitPopup.CloseUIWindow();
		}
		
		if (MapArea.Instance != null)
		{
			MapArea.Instance.ClearHighlights();
		}

		LoginManager.Instance.PerformFacebookLogin();
	}

	private void ShowInviteFriends(GameObject g)
	{
		if (SceneLoader.Instance.IsLoadingScene || !MapArea.Instance.CanBeInteractedWith)
		{
			return;
		}
		
		MultiFriendSelector.ShowFor(MultiFriendSelector.Config.REQUEST_CURRENCY, "map_ui", null);
	}

	/// <summary>
	/// Marks that the player has interacted, then closes the map popups; does nothing without a map
	/// area.
	/// </summary>
	private void CloseMapPopups() 
	{
		if(MapArea.Instance != null) 
		{
			MapArea.Instance.PlayerHasInteracted = true;
			MapArea.Instance.ClosePopups();
		}
	}
	
	private void MoshlingCollectionButtonPressed(GameObject g)
	{
		if (SceneLoader.Instance.IsLoadingScene || !MapArea.Instance.CanBeInteractedWith)
		{
			return;
		}
		GA.API.Design.NewEvent("map:treehouse_button_pressed");
		CloseMapPopups();

		// PushDepth saves the fader depth, and the PopDepth call after the fade-in restores it.
		CameraFader.Instance.PushDepth();
		if (DeviceManager.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE)
		{
			// To account for the sorting bug that can appear on some phones
			CameraFader.Instance.SetDepthInFrontOf(TopBarWindow.Instance, WindowStackController.Instance.GameWindowStack);
		}

		// The overlay opens before the fade starts and is closed inside the fade-out callback, so
		// it blocks the inbox button during the transition.
		UIWindow<TouchCancelingOverlay>.OpenUIWindow(WindowStackController.Instance.GameWindowStack,
		                                             delegate(object theUIWIndow) {},
		                                             delegate(object theUIWIndow) {},
		                                             () => { });


		// After a 0.35 second fade to black the map is disabled, the overlay closed, map camera
		// touch and NGUI fall-through turned off, and the collection shown before fading back in.
		CameraFader.Instance.FadeOut(delegate
		{
			MapArea.Instance.SetEnabled(false);
			if (UIWindow<TouchCancelingOverlay>.IsUIWindowOpen())
			{
				UIWindow<TouchCancelingOverlay>.CloseUIWindow();
			}
			GameTouchManager.Instance.RemoveSingleTouchTarget(MapCamera.Instance);
			if (NGUITouchFallThrough.Instance != null)
			{
				NGUITouchFallThrough.Instance.SetEnabled(false);
			}
			MoshlingCollectionRoot.Instance.EnableForMapView();
			CameraFader.Instance.FadeIn(delegate
			{
				CameraFader.Instance.PopDepth();
			});
		}, Color.black, 0.35f);
	}

	/// <summary>
	/// Unlike the other buttons, _FacebookLoginButton has no null check here, so it must be
	/// assigned.
	/// </summary>
	private void Update()
	{
		if (_MessageInboxButton != null)
		{
			// We don't want to open the message inbox if in the middle of navigating to another screen
			bool mapInteractable = MapArea.Instance != null && MapArea.Instance.CanBeInteractedWith;
			bool worldMapInteractable = WorldMap.Instance != null && WorldMap.Instance.CanBeInteractedWith;
			
			// The inbox button stays clickable while either the area map or the world map can be
			// interacted with.
			_MessageInboxButton.GetComponent<UIButton>().isEnabled = mapInteractable || worldMapInteractable;

			// Toggle button enabled and visible based on facebook login
			_MessageInboxButton.SetActive(LoginManager.Instance.IsLoggedIn);

			// Stopgap code re-enabling the button when we do log in to FB, until we can fully separate the message inbox out
			// of the map
			UpdateNotificationBadge();
		}

		// Toggle button enabled and visible based on facebook login
		if (_InviteFriendsButton != null)
		{
			_InviteFriendsButton.SetActive(LoginManager.Instance.IsLoggedIn);
		}

		// Display the Facebook Login button if needed
		_FacebookLoginButton.SetActive(!LoginManager.Instance.IsLoggedIn);
	}

	/// <summary>
	/// Each star count setter formats the count into its label through the label's localisation
	/// key, skipping unassigned labels.
	/// </summary>
	public void SetMetaMapMaxStarCount(int count)
	{
		if (_MetaMapStarsMaxCountLabel != null)
		{
			_MetaMapStarsMaxCountLabel.FormatFromLocaKey(count);
		}
	}

	public void SetMetaMapCurrentStarCount(int count)
	{
		if (_MetaMapStarsCurrentCountLabel != null)
		{
			_MetaMapStarsCurrentCountLabel.FormatFromLocaKey(count);
		}
	}

	public void SetAreaMapMaxStarCount(int count)
	{
		if (_AreaMapStarsMaxCountLabel != null)
		{
			_AreaMapStarsMaxCountLabel.FormatFromLocaKey(count);
		}
	}

	public void SetAreaMapCurrentStarCount(int count)
	{
		if (_AreaMapStarsCurrentCountLabel != null)
		{
			_AreaMapStarsCurrentCountLabel.FormatFromLocaKey(count);
		}
	}

    /// <summary>
    /// Opens the sales screen, passing the literal "map-button".
    /// </summary>
    private void OnSalesButtonClicked(GameObject g)
    {
        SalesUI.SetupAndShow("map-button");
    }
}
