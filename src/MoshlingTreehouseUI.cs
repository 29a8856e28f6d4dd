using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Match3;

/// <summary>
/// UI for Moshling treehouse. 
/// </summary>
public class MoshlingTreehouseUI : MonoBehaviour, GameSingleTouchableInterface
{
	public GameObject _CloseButton;
	
	public GameObject _UpButton;
	public GameObject _DownButton;
	
	public GameObject _CloseButton_Portrait;
	public GameObject _UpButton_Portrait;
	public GameObject _DownButton_Portrait;
	
	public GameObject _RescueMoreRoot;
	public UILabel _RescueCountLabel;
	public UILabel _RescuePrizeLabel;
	
	public GameObject _UIRootLandscape;
	public GameObject _UIRootPortrait;
	
	public GameObject _MoshlingCollectionSetPrefab;
	public GameObject _MoshlingCollectionSetRoot;
	
	private const float UI_FADE_TIME = 0.2f;
	
	/// <summary>
	/// Drag state for board.
	/// </summary>
	private enum DragStateType
	{
		NONE,
		TOUCH_DOWN,
		DRAGGING
	}
	
	private bool _initialised = false;
	
	// This is used to not update the dialog preemptivly.
	private bool _firstLoadOfMoshlingSet = false;
	
	/// <summary>
	/// The list of moshling collection sets, containing a GameObject for each set.
	/// </summary>
	private List<MoshlingCollectionSet> _moshlingCollectionSets = new List<MoshlingCollectionSet>();	
	
	/// <summary>
	/// Map of collection set number to list of moshlings in that set, based on the moshlings in the current area.
	/// </summary>
	private Dictionary<int, List<Moshling>> _moshlingsInCollectionGroups;
	
	/// <summary>
	/// List of collection sets that contain at least one moshling. This maps views to collection sets with moshlings in them.
	/// </summary>
	private List<int> _visibleMoshlingCollectionGroups;
	
	/// <summary>
	/// Mode types for Moshling treehouse.
	/// </summary>
	public enum Mode
	{		
		NORMAL, // This is a normal Moshling treehouse.
		MOSHLING_COLLECTION_ANIM, // This is a Moshling treehouse that is showing an anim of a moshling collected after a level.
		TUTORIAL
	}
	
	/// <summary>
	/// Touch state for UI.
	/// </summary>
	private enum TouchState
	{
		NONE,
		DOWN_ON_NGUI
	}
	
	/// <summary>
	/// The state of dragging in the board.
	/// </summary>
	private DragStateType _dragState = DragStateType.NONE;
	/// <summary>
	/// Paging states used for board paging.
	/// </summary>
	private enum PagingStateType
	{
		NONE,
		MOVING_TO_DESTINATION_PAGE
	}
	/// <summary>
	/// The state of paging in the board.
	/// </summary>
	private PagingStateType _pagingState = PagingStateType.NONE;
	
	/// <summary>
	/// The speed used when dragging or moving to the destination view.
	/// </summary>
	private float _dragSpeed = 0;
	/// <summary>
	/// The index of the destination view when moving to a destination view.
	/// </summary>
	private int _destinationSetIndex = 0;
	
	/// <summary>
	/// The position of the last touch down.
	/// </summary>
	private Vector3 _touchDownPos = Vector3.zero;
	/// <summary>
	/// The last position of touch.
	/// </summary>
	private Vector3 _touchDownLastPos = Vector3.zero;

	/// <summary>
	/// The state of the touch.
	/// </summary>
	private TouchState _touchState = TouchState.NONE;
	
	/// <summary>
	/// The minimum amount required to move in a direction before an actual drag is acknowledged.
	/// </summary>
	private float MIN_MOVE_AMOUNT = 1f;
	/// <summary>
	/// The max speed for dragging the board.
	/// </summary>
	private float MAX_SPEED = 3000f;
	/// <summary>
	/// The min speed for dragging the board.
	/// </summary>
	private float MIN_SPEED = 2000f;
	/// <summary>
	/// The speed below which the board snaps to the nearest page.
	/// </summary>
	private float MIN_SPEED_FOR_PAGING = 100f;
	
	/// <summary>
	/// The moshling that was touched on this touch.
	/// </summary>
	private MoshlingCollectionMoshling _touchedMoshling;
	/// <summary>
	/// The position of touch down on the moshling.
	/// </summary>
	private Vector3 _moshlingTouchDownPos = Vector3.zero;
	/// <summary>
	/// The min distance the touch has to move before a moshling is cancelled being touched.
	/// </summary>
	private float MIN_DISTANCE_TO_CANCEL_MOSHLING = 10f;
	
	/// <summary>
	/// Invoked once the treehouse has been initialised.
	/// </summary>
	public Action MoshlingTreehouseInitialised = delegate {};
	
	/// <summary>
	/// Whether the dragging is allowed.
	/// </summary>
	private bool _dragAllowed = false;
	
	/// <summary>
	/// UI Visibility states for fading in/out.
	/// </summary>
	private enum UIVisibilityState
	{
		HIDDEN,
		APPEARING,
		VISIBLE,
		DISAPPEARING
	}
	private UIVisibilityState _uiState = UIVisibilityState.VISIBLE;
	/// <summary>
	/// The UI fade is the GoTween for fading the UI in/out. This is used for animating the UI in/out.
	/// </summary>
	private GoTween _fadeTween = null;
	
	/// <summary>
	/// The first moshling collection set.
	/// </summary>
	public MoshlingCollectionSet FirstSet
	{
		get { return _moshlingCollectionSets.First(); }
	}
	
	private void Awake()
	{
		switch(SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation)
		{	
			case DeviceManager.OrientationType.PORTRAIT:
				_UIRootLandscape.SetActive(false);
				_UIRootPortrait.SetActive(true);
				break;
			case DeviceManager.OrientationType.LANDSCAPE:
			default:
				_UIRootLandscape.SetActive(true);
				_UIRootPortrait.SetActive(false);
				break;
		}

		DisableContinueButton();
	}
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start ()
	{
		PostStart();
	}
	
	private void PostStart()
	{
	    // Set up
        UIEventListener.Get(_CloseButton).onClick += delegate(GameObject go)
		{
			CloseButtonPressed();
		};	
        UIEventListener.Get(_UpButton).onClick += delegate(GameObject go)
		{
			UpButtonPressed();
		};	
        UIEventListener.Get(_DownButton).onClick += delegate(GameObject go)
		{
			DownButtonPressed();
		};	
        UIEventListener.Get(_CloseButton).onPress = delegate(GameObject go, bool state)
		{
            _touchState = state ? TouchState.DOWN_ON_NGUI : TouchState.NONE;
		};

        UIEventListener.Get(_CloseButton_Portrait).onClick += delegate(GameObject go)
		{
			CloseButtonPressed();
		};	
        UIEventListener.Get(_UpButton_Portrait).onClick += delegate(GameObject go)
		{
			UpButtonPressed();
		};	
        UIEventListener.Get(_DownButton_Portrait).onClick += delegate(GameObject go)
		{
			DownButtonPressed();
		};	
        UIEventListener.Get(_CloseButton_Portrait).onPress = delegate(GameObject go, bool state)
		{
            _touchState = state ? TouchState.DOWN_ON_NGUI : TouchState.NONE;
		};
		
		_initialised = true;
		MoshlingTreehouseInitialised();
	}
	
	/// <summary>
	/// Mode of this treehouse.
	/// </summary>
	/// <value>The moshling treehouse mode.</value>
	public Mode MoshlingTreehouseUIMode
	{
		get;
		private set;
	}

	/// <summary>
	/// Sets the moshling collection mode.
	/// </summary>
	/// <returns>The moshling collection mode.</returns>
	/// <param name="mode">Mode.</param>
	/// <param name="moshling">Moshling.</param>
	public void SetMoshlingCollectionMode(Mode mode, Moshling moshling)
	{
		MoshlingTreehouseUIMode = mode;
		
		// Display the cell of the moshling to collect.
		MoshlingCollectionSet showingSet = GetCurrentMoshlingCollectionSet();
		
		switch(mode)
		{
			case Mode.NORMAL:
			{
				_firstLoadOfMoshlingSet = true;
			
				// Enable the UI
				EnableUI();
				
				// Show the moshlings
				if(showingSet != null)
				{
					// Normal mode
					GetCurrentMoshlingCollectionSet().SetShowingMoshling(null);
				}
				
				// Allow dragging
				SetDraggingAllowed(true);
			}
			break;
			case Mode.MOSHLING_COLLECTION_ANIM:
			{
				// Disable the UI
				DisableUI();
			
				// Show the moshlings
				if(showingSet != null)
				{
					// Collection mode, find the correct cell based on the moshling
					GetCurrentMoshlingCollectionSet().SetShowingMoshling(moshling);
				}

				// Disallow dragging
				SetDraggingAllowed(false);
			}
			break;
			case Mode.TUTORIAL:
			{
				// Disable the UI
				DisableUI();

				// Show the moshlings
				if(showingSet != null)
				{
					// Tutorial mode
					GetCurrentMoshlingCollectionSet().SetShowingMoshling(null);
				}

				// Disallow dragging
				SetDraggingAllowed(false);
			}
			break;
		}
	}
	
	public void EnableContinueButton()
	{
		_CloseButton.SetActive(true);
		_CloseButton_Portrait.SetActive(true);
	}

	public void DisableContinueButton()
	{
		_CloseButton.SetActive(false);
		_CloseButton_Portrait.SetActive(false);
	}

	public void SetDraggingAllowed(bool draggingEnabled)
	{
		_dragAllowed = draggingEnabled;
	}

	private void EnableUI()
	{		
		UpdateArrowButtonState();

		_CloseButton.SetActive(true);
		_CloseButton_Portrait.SetActive(true);
	}
	
	private void DisableUI()
	{
		_CloseButton.SetActive(false);
		_UpButton.SetActive(false);
		_DownButton.SetActive(false);
		_CloseButton_Portrait.SetActive(false);
		_UpButton_Portrait.SetActive(false);
		_DownButton_Portrait.SetActive(false);
	}
	
	/// <summary>
	/// Refreshs the moshling groups.
	/// </summary>
	public void RefreshMoshlingGroups()
	{
		// Groups are keyed by CollectionSet number; only numbers with at least one moshling in the
		// area get a key, so empty groups never appear as pages.
		_moshlingsInCollectionGroups = new Dictionary<int, List<Moshling>>();
		
		// First, calculate the moshling collection groups based on the loaded moshlings
		MapAreaData currentAreaData = SingletonBehaviour<MapProgressController>.Instance.GetMapAreaData(SingletonBehaviour<MapProgressController>.Instance.CurrentlyShownMapArea);
		
		// Load the moshlings and add them to the correct group
		List<Moshling> moshlingsInCurrentArea =
			currentAreaData.GetMoshlingsInArea().Select(moshling => MoshlingLoader.LoadMoshling(moshling)).ToList();
		foreach(Moshling moshling in moshlingsInCurrentArea)
		{
			if(!_moshlingsInCollectionGroups.ContainsKey(moshling.CollectionSet))
			{
				_moshlingsInCollectionGroups[moshling.CollectionSet] = new List<Moshling>();
			}
			_moshlingsInCollectionGroups[moshling.CollectionSet].Add(moshling);
		}
		
		// From the collection sets, map view indexes to actual collection set groups (ignoring empty groups)
		_visibleMoshlingCollectionGroups = _moshlingsInCollectionGroups.Keys.ToList();
		
		// Clear out any sets that have been loaded so we reload the moshlings
		for(int i = 0; i < _moshlingCollectionSets.Count; i++)
		{			
			DestroyMoshlingCollectionSet(i);
		}
		
		// Fill collectionSet list with the the correct size, with null values
		_moshlingCollectionSets = new List<MoshlingCollectionSet>(_moshlingsInCollectionGroups.Count);
		for(int i = 0; i < _moshlingsInCollectionGroups.Count; i++)
		{
			_moshlingCollectionSets.Add(null);
		}
	}
	
	public void SetEnabled(bool enabled)
	{
		if(enabled)
		{
			SingletonBehaviour<GameTouchManager>.Instance.AddSingleTouchTarget(this);
			SingletonBehaviour<GameTouchManager>.Instance.StartHandlingTouches();
			SingletonBehaviour<BackButtonHandler>.Instance.AddBackButtonHandler(CloseButtonPressed);
		}
		else
		{
			SingletonBehaviour<GameTouchManager>.Instance.RemoveSingleTouchTarget(this);
			
			// Destroy any loaded collection sets
			for(int i = 0; i < _moshlingCollectionSets.Count; i++)
			{			
				DestroyMoshlingCollectionSet(i);
			}
		}
	}	
	
	private void CloseButtonPressed()
	{
		// The back handler is removed even when the inspector is open and nothing else happens.
		SingletonBehaviour<BackButtonHandler>.Instance.RemoveLastBackButtonHandler();
		bool performAction = true;
		
		if(MoshlingInspectorUI.Instance != null && MoshlingInspectorUI.Instance.IsOpen())
		{
			performAction = false;
		}
		
		if(performAction)
		{
			SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.UI_SELECT);
			
			// Coming from a map area scene, the map is re-enabled in place behind a camera fade
			// with touches blocked by an overlay; otherwise the map area scene is loaded as after
			// a won level.
			if(SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance.LastLoadedScene.Contains("Area"))
			{
				UIWindow<TouchCancelingOverlay>.OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, (anim)=>
				                                             {},
				                                             (a)=>
				                                             {},
				                                             ()=> {}
				                                             );
				
				SingletonBehaviour<CameraFader>.Instance.FadeOut(delegate() {
					SingletonBehaviour<MoshlingCollectionRoot>.Instance.SetVisible(false);
					SingletonBehaviour<MapArea>.Instance.SetEnabled(true);
					SingletonBehaviour<CameraFader>.Instance.FadeIn(delegate()
					{
						if(NGUITouchFallThrough.Instance != null)
						{
							NGUITouchFallThrough.Instance.SetEnabled(true);
						}
						
						if(UIWindow<TouchCancelingOverlay>.IsUIWindowOpen())
						{
							UIWindow<TouchCancelingOverlay>.CloseUIWindow();
						}
						
						SingletonBehaviour<GameTouchManager>.Instance.AddSingleTouchTarget(SingletonBehaviour<MapCamera>.Instance);
					});
				},null, 0.35f);
			}
			else
			{
				SingletonBehaviour<MoshlingCollectionRoot>.Instance.SetVisible(false);
				GameToMapExchangeData data = new GameToMapExchangeData(GameToMapExchangeData.ReasonForChange.won, SingletonBehaviour<Match3Controller>.Instance.LevelDescription);
				SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance.DownloadAndLoadScene(SingletonBehaviour<MapProgressController>.Instance.CurrentMapArea, data, true, delegate{});
			}
		}
	}
	
	private void OnDestroy()
	{
		if(SingletonBehaviour<GameTouchManager>.Instance != null)
		{
			SingletonBehaviour<GameTouchManager>.Instance.RemoveSingleTouchTarget(this);
		}
		
		// Dropping subscribers avoids callbacks into objects that held on to this destroyed
		// screen.
		MoshlingTreehouseInitialised = delegate {};
	}
	
	/// <summary>
	/// Gets the current Moshling collection set.
	/// </summary>
	/// <returns>The current moshling collection set.</returns>
	public MoshlingCollectionSet GetCurrentMoshlingCollectionSet()
	{
		if(_moshlingCollectionSets != null && _destinationSetIndex >= 0 && _destinationSetIndex < _moshlingCollectionSets.Count)
		{
			return _moshlingCollectionSets[_destinationSetIndex];
		}
		
		return null;
	}

	public void SetVisibleCollectionSetForMoshling(Moshling moshlingToShow)
	{
		if(moshlingToShow == null)
			return;

		int groupIndex = -1;

		// First find the group that has this moshling in it
		foreach(KeyValuePair< int, List< Moshling > > entry in _moshlingsInCollectionGroups)
		{
			List < Moshling > group = entry.Value;

			foreach (Moshling moshling in group)
			{
				if (moshling.AssetName == moshlingToShow.AssetName)
				{
					groupIndex = entry.Key;
					break;
				}
			}
		}
		
		if(groupIndex != -1)
		{
			// groupIndex is a group number and index is its page; the page, not the group number,
			// is what SetVisibleCollectionSet takes.
			int index = _visibleMoshlingCollectionGroups.IndexOf(groupIndex);

			if (index != -1)
			{
				SetVisibleCollectionSet (index);
			}
		}
	}

	public void SetVisibleCollectionSetIndex(int setIndex)
	{
		if(_visibleMoshlingCollectionGroups != null && setIndex >= 0 && setIndex < _visibleMoshlingCollectionGroups.Count)
		{
			// setIndex is already a page index, so it is passed through as is.
			SetVisibleCollectionSet(setIndex);
		}
	}

	/// <summary>
	/// Sets the visible collection set.
	/// </summary>
	/// <param name='viewIndex'>
	/// Set view index.
	/// </param>
	public void SetVisibleCollectionSet(int viewIndex)
	{
		// Clear out any sets that have been loaded in the wrong position
		for(int i = 0; i < _moshlingCollectionSets.Count; i++)
		{
			if(i == viewIndex)
			{
				continue;
			}
			
			DestroyMoshlingCollectionSet(i);
		}

		// Snaps straight to the page with no tween; every other set is destroyed first so only
		// this page and its neighbour above exist afterwards.
		float yPos = viewIndex * GetCollectionSetHeight();
		SetViewY(yPos);
		_destinationSetIndex = viewIndex;
		DragState = DragStateType.NONE;
		PagingState = PagingStateType.NONE;
		UpdateArrowButtonState();

        UpdatePortraitBoostButton();
	}
	
	/// <summary>
	/// Updates the state of the arrow buttons.
	/// </summary>
	private void UpdateArrowButtonState()
	{
		if(MoshlingTreehouseUIMode == Mode.NORMAL)
		{
			// Arrows only update in NORMAL mode; other modes keep them hidden as DisableUI left
			// them.
			bool upButtonActive = _destinationSetIndex < (_visibleMoshlingCollectionGroups.Count - 1);
			bool downButtonActive = _destinationSetIndex > 0;
			
			_UpButton.SetActive(upButtonActive);
			_DownButton.SetActive(downButtonActive);
			
			_UpButton_Portrait.SetActive(upButtonActive);
			_DownButton_Portrait.SetActive(downButtonActive);
		}
	}
	
	/// <summary>
	/// Makes the Moshling follow game object.
	/// </summary>
	/// <param name='objectToFollow'>
	/// Object to follow.
	/// </param>
	/// <param name='moshlingName'>
	/// Moshling name.
	/// </param>
	public void MakeMoshlingFollowGameObject(GameObject objectToFollow, string moshlingName)
	{
		// No bounds check here; _destinationSetIndex must be a valid page.
		MoshlingCollectionSet collectionSet = _moshlingCollectionSets[_destinationSetIndex];
		if(collectionSet != null)
		{
			collectionSet.MakeMoshlingFollowGameObject(objectToFollow, moshlingName);
		}
	}
	
	/// <summary>
	/// Moves the view the y amount.
	/// </summary>
	/// <param name='moveAmount'>
	/// Move amount.
	/// </param>
	public void MoveViewY(float moveAmount)
	{
		float yPos = -_MoshlingCollectionSetRoot.transform.localPosition.y + moveAmount;
		SetViewY(yPos);
	}
	
	/// <summary>
	/// Sets the actual y possision based on the transform of the board
	/// </summary>
	public void SetViewY(float viewY)
	{
		// The root moves opposite to the view: viewY 2 pages up puts the root at -2 page heights.
		// From the fractional page, up to two sets are kept alive and all others destroyed, e.g.
		// viewY 1.3 heights loads sets 1 and 2 only.
		_MoshlingCollectionSetRoot.transform.localPosition = new Vector3(_MoshlingCollectionSetRoot.transform.localPosition.x, -viewY, _MoshlingCollectionSetRoot.transform.localPosition.z);
		
		// Figure out which collection sets need to be visible based on the current position
		// Calculate this by passing through each collection set's relative position to the current view world position
		float visibilityFraction =  viewY / GetCollectionSetHeight();
		int setIndex = Mathf.FloorToInt(visibilityFraction);
		visibilityFraction -= setIndex;
		
		List<int> indexesToShow = new List<int> {setIndex};
		int nextIndex = setIndex + 1;

		// If we are in-between a set now, then also show the next set above
		if(visibilityFraction > 0 && nextIndex <= _visibleMoshlingCollectionGroups.Count)
		{
			indexesToShow.Add(nextIndex);
		}

		// Walks the set slots, not the index list, so an index beyond the slot count is never
		// created here.
		for(int i = 0; i < _moshlingCollectionSets.Count; i++)
		{
			if(indexesToShow.Contains(i))
			{
				CreateMoshlingCollectionSet(i);
			}
			else
			{
				DestroyMoshlingCollectionSet(i);
			}
		}
	}
	
	/// <summary>
	/// Gets a value indicating whether this <see cref="MoshlingTreehouseUI"/> is initialised.
	/// </summary>
	/// <value>
	/// <c>true</c> if initialised; otherwise, <c>false</c>.
	/// </value>
	public bool Initialised
	{
		get { return _initialised; }
	}
	
	/// <summary>
	/// Gets the height of the collection set.
	/// </summary>
	/// <returns>The collection set height.</returns>
	private float GetCollectionSetHeight()
	{
		return Defines.CAMERA_HEIGHT;
	}
	
	/// <summary>
	/// Destroys the moshling collection set at the view index.
	/// </summary>
	/// <param name='viewIndex'>
	/// The view index.
	/// </param>
	private void DestroyMoshlingCollectionSet(int viewIndex)
	{
		if(viewIndex < 0 || viewIndex >= _moshlingCollectionSets.Count)
		{
			return;
		}
		
		MoshlingCollectionSet moshlingCollectionSetGO = _moshlingCollectionSets[viewIndex];
		if(moshlingCollectionSetGO != null)
		{
			Destroy(moshlingCollectionSetGO.gameObject);
			_moshlingCollectionSets[viewIndex] = null;
		}
	}
	
	/// <summary>
	/// Handles the event for moshling has been touched.
	/// </summary>
	/// <param name='moshlingCollectionMoshling'>
	/// Moshling collection moshling.
	/// </param>
	/// <param name='touched'>
	/// The bool value of touched moshling.
	/// </param>
	private void MoshlingTouched(MoshlingCollectionMoshling moshlingCollectionMoshling, bool touched)
	{
		if(touched)
		{
			_touchedMoshling = moshlingCollectionMoshling;
		}
		else
		{
			_touchedMoshling = null;
		}
	}
	
	/// <summary>
	/// Creates the moshling collection set.
	/// </summary>
	/// <param name='setIndex'>
	/// Set index.
	/// </param>
	private void CreateMoshlingCollectionSet(int setIndex)
	{
		if(setIndex < 0 || setIndex >= _visibleMoshlingCollectionGroups.Count)
		{
			return;
		}
		
		if(_moshlingCollectionSets[setIndex] != null)
		{
			return;
		}
		
		GameObject moshlingCollectionSetGO = (GameObject)GameObject.Instantiate(_MoshlingCollectionSetPrefab);
		MoshlingCollectionSet moshlingCollectionSetDER = moshlingCollectionSetGO.GetComponent<MoshlingCollectionSet>();
		_moshlingCollectionSets[setIndex] = moshlingCollectionSetDER;
		// The set reports moshling presses here so Update can cancel them when the touch turns
		// into a drag.
		moshlingCollectionSetDER.MoshlingTouched = MoshlingTouched;
		
		moshlingCollectionSetGO.transform.SetParentMaintainingTransform(_MoshlingCollectionSetRoot.transform);
		moshlingCollectionSetGO.SetLayerRecursively(_MoshlingCollectionSetRoot.layer);
		// Each page is stacked one height higher and 1 unit nearer in z than the page below.
		moshlingCollectionSetGO.transform.localPosition = new Vector3(0, setIndex * GetCollectionSetHeight(), -1 * setIndex);
		
		moshlingCollectionSetDER.SetupForSet(_visibleMoshlingCollectionGroups[setIndex], setIndex, _moshlingsInCollectionGroups[_visibleMoshlingCollectionGroups[setIndex]]);
	}
	
	/// <summary>
	/// Gets or sets the state of the touch.
	/// </summary>
	private DragStateType DragState
	{
		get
		{
			return _dragState;
		}
		set
		{
			//If the drag state has changed to a drag, hide the UI. 
			if(_dragState != DragStateType.DRAGGING && value == DragStateType.DRAGGING)
			{
				//Hide the UI.
				HideUI();
			}
			//If the drag state has changed from dragging to none while not paging, show the UI.
			else if(_dragState == DragStateType.DRAGGING && value == DragStateType.NONE && PagingState != PagingStateType.MOVING_TO_DESTINATION_PAGE)
			{
				ShowUI();
			}
			
			_dragState = value;
		}
	}
	
	/// <summary>
	/// Gets or sets the paging state for the board paging.
	/// </summary>
	private PagingStateType PagingState
	{
		get
		{
			return _pagingState;
		}
		set
		{
			//If paging to the destination page has finished and there is no drag, show the UI.
			if(_pagingState == PagingStateType.MOVING_TO_DESTINATION_PAGE && value == PagingStateType.NONE && DragState == DragStateType.NONE)
			{
				ShowUI();
			}
			_pagingState = value;
		}
	}
	
	/// <summary>
	/// Method for weather to hide the UI, animated is if it will fade out "cool" or snap off option
	/// </summary>
	/// <param name='animated'>
	/// Animated.
	/// </param>
	private void HideUI(bool animated = true)
	{
		// Reversing a fade in progress kills its tween first; otherwise its onComplete would later
		// overwrite the new state.
		if(_uiState == UIVisibilityState.APPEARING)
		{
			//Destroy the tween and set to null.
			if(_fadeTween != null)
			{
				_fadeTween.destroy();
				_fadeTween = null;
			}
			_uiState = UIVisibilityState.VISIBLE;
		}
		
		// Only a fully visible UI is faded out, so repeated calls while hiding or hidden do
		// nothing.
		if(_uiState == UIVisibilityState.VISIBLE)
		{
			//Hard-coded because the root UI GO is inactive.... derp
			UIPanel uiPanel = SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE ?
				_UIRootLandscape.GetComponent<UIPanel>() : _UIRootPortrait.GetComponent<UIPanel>();
	
			//Null ref check. 
			if(uiPanel == null)
				return;
			
			if(animated)
			{
				_uiState = UIVisibilityState.DISAPPEARING;
				
				//Do the tween to fade the UI out. 
				_fadeTween = Go.to(uiPanel, UI_FADE_TIME, new GoTweenConfig().floatProp("alpha", 0f).onComplete( delegate(AbstractGoTween obj){
					//Set the ui state to hidden. 
					_uiState = UIVisibilityState.HIDDEN;
				}));
			}
			else //Just snap it off/on
			{
				//Set the alpha.
				uiPanel.alpha = 0f;
				//Set the ui state to hidden. 
				_uiState = UIVisibilityState.HIDDEN;
			}
		}
	}
	
	/// <summary>
	/// Method for weather to show the UI, animated is if it will fade in "cool" or snap on option
	/// </summary>
	/// <param name='animated'>
	/// Animated.
	/// </param>
	private void ShowUI(bool animated = true)
	{
		// Mirror of HideUI: a fade-out in progress is cancelled, then the UI is treated as hidden
		// and faded back in.
		if(_uiState == UIVisibilityState.DISAPPEARING)
		{
			//Destroy the tween and set to null.
			if(_fadeTween != null)
			{
				_fadeTween.destroy();
				_fadeTween = null;
			}
			_uiState = UIVisibilityState.HIDDEN;
		}
		
		//If the UI is hidden, then we need to show it. 
		if(_uiState == UIVisibilityState.HIDDEN)
		{
            // Arrow and prize hint state are refreshed before fading in, since the page may have
            // changed while hidden.
            UpdateArrowButtonState();
            UpdatePortraitBoostButton();

			//Hard-coded because the root UI GO is inactive.... derp
			UIPanel uiPanel = SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE ?
				_UIRootLandscape.GetComponent<UIPanel>() : _UIRootPortrait.GetComponent<UIPanel>();

			//Null ref check. 
			if(uiPanel == null)
				return;
			
			if(animated)
			{
				_uiState = UIVisibilityState.APPEARING;
				
				//Do the tween to fade the UI in. 
				_fadeTween = Go.to(uiPanel, UI_FADE_TIME, new GoTweenConfig().floatProp("alpha", 1f).onComplete( delegate(AbstractGoTween obj){
					//Set the ui state to visible. 
					_uiState = UIVisibilityState.VISIBLE;
				}));
			}
			else //Just snap it off/on
			{
				//Set the alpha.
				uiPanel.alpha = 1f;
				//Set the ui state to visible. 
				_uiState = UIVisibilityState.VISIBLE;
			}
		}
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update ()
	{	
		bool isInspectorOpen = MoshlingInspectorUI.Instance != null && MoshlingInspectorUI.Instance.IsOpen();
		
		if(!isInspectorOpen)
		{
			if(DragState != DragStateType.NONE)
			{
				if(_touchedMoshling != null)
				{

					// Both positions are set only by touch events, so this measures how far the
					// finger has moved since it went down on the moshling.
					Vector3 dragDiff = _moshlingTouchDownPos - _touchDownPos;
					float dragAmount = dragDiff.magnitude;
					
					// Moving more than 10 units cancels the moshling touch so a drag that starts
					// on a moshling scrolls instead of selecting it.
					if(dragAmount > MIN_DISTANCE_TO_CANCEL_MOSHLING)
					{
						_touchedMoshling.CancelTouch();
					}
				}
				
				// diff is the finger movement since the last frame that moved the view; speed is
				// that movement in units per second and keeps its sign.
				Vector3 diff = _touchDownPos - _touchDownLastPos;
				float speed = diff.y / Time.deltaTime;
				
				// Check if we need to update the view offset
				if(Mathf.Abs(diff.y) >= MIN_MOVE_AMOUNT)
				{	
					bool isSpeedNegative = speed < 0;

					// The stored speed is clamped to 2000..3000 with the drag's sign, so release
					// paging never crawls; e.g. a 500/s drag pages at 2000/s.
					_dragSpeed = Mathf.Clamp(Mathf.Abs(speed), MIN_SPEED, MAX_SPEED);
					
					if(isSpeedNegative)
					{
						_dragSpeed *= -1;
					}
					
					DragState = DragStateType.DRAGGING;
					PagingState = PagingStateType.NONE;

					// Past the first page (root above 0) or past the last page, the move is halved
					// to give a rubber-band feel.
					float newY = _MoshlingCollectionSetRoot.transform.localPosition.y - diff.y;
					if(newY > 0)
					{
						diff.y *= 0.5f;
					}

					float bottomY = (_visibleMoshlingCollectionGroups.Count - 1) * GetCollectionSetHeight() + _MoshlingCollectionSetRoot.transform.localPosition.y;
					if(bottomY < 0)
					{
						diff.y *= 0.5f;
					}

					MoveViewY(-diff.y);
					
					_touchDownLastPos = _touchDownPos;
				}
				
				// A slow finger snaps to the nearest page by rounding: 1.4 pages goes to page 1,
				// 1.6 to page 2.
				if(Mathf.Abs(speed) < MIN_SPEED_FOR_PAGING)
				{
					// Calculate the page to move to is home/destination page index is the index to use to reference current/destination page.
					float visibilityFraction = -_MoshlingCollectionSetRoot.transform.localPosition.y / GetCollectionSetHeight();
					
					int setIndex = Mathf.FloorToInt(visibilityFraction);
					float fraction = visibilityFraction - setIndex;
					if(fraction >= 0.5f)
					{
						setIndex++;
					}
					
					// The clamp keeps the destination within 0..count-1 even after over-dragging
					// past either end.
					_destinationSetIndex = Mathf.Clamp(setIndex, 0, _visibleMoshlingCollectionGroups.Count - 1);
				}
				else
				{
					// Calculate the page to move to is home/destination page index is the index to use to reference current/destination page.
					float visibilityFraction = -_MoshlingCollectionSetRoot.transform.localPosition.y / GetCollectionSetHeight();
					
					int setIndex = Mathf.FloorToInt(visibilityFraction);
					float fraction = visibilityFraction - setIndex;

					if(speed < 0)
					{
						setIndex++;
					}
					
					_destinationSetIndex = Mathf.Clamp(setIndex, 0, _visibleMoshlingCollectionGroups.Count - 1);
				}
			}
		}
		
		if(PagingState == PagingStateType.MOVING_TO_DESTINATION_PAGE)
		{
			// Page n sits at root y = -n page heights.
			float destOffset = -_destinationSetIndex * GetCollectionSetHeight();
			
			float yDiff = _MoshlingCollectionSetRoot.transform.localPosition.y - destOffset;
			float distToMove = _dragSpeed * Time.deltaTime;
			// distToMove is forced to point toward the destination whatever sign _dragSpeed had.
			if(Mathf.Sign(distToMove) == Mathf.Sign(yDiff))
			{
				distToMove *= -1;
			}
			
			bool pagingComplete = false;
			
			// The last step is trimmed to land exactly on the page, which is what ends paging;
			// without it the view would overshoot and oscillate.
			if(Mathf.Abs(distToMove) > Mathf.Abs(yDiff))
			{
				distToMove = -yDiff;
				pagingComplete = true;
			}
			
			MoveViewY(-distToMove);
			
			if(pagingComplete)
			{
				PagingState = PagingStateType.NONE;
			}
			
			UpdateArrowButtonState();
		}
	}

	/// <summary>
	/// Ups the button pressed.
	/// </summary>
	private void UpButtonPressed()
	{
		// This allows _destinationSetIndex to reach the group count; the up button itself is
		// hidden on the last page by UpdateArrowButtonState.
		if(_destinationSetIndex < _visibleMoshlingCollectionGroups.Count)
		{
			SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.UI_SELECT);
		
			// Hide the UI
			HideUI(true);
			
			_dragSpeed = MAX_SPEED;
			_destinationSetIndex++;
			PagingState = PagingStateType.MOVING_TO_DESTINATION_PAGE;
			DragState = DragStateType.NONE;
			
			UpdateArrowButtonState();
		}
	}
	
	/// <summary>
	/// Downs the button pressed.
	/// </summary>
	private void DownButtonPressed()
	{
		if(_destinationSetIndex > 0)
		{
			SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.UI_SELECT);
		
			// Hide the UI
			HideUI(true);
			
			_dragSpeed = -MAX_SPEED;
			_destinationSetIndex--;
			PagingState = PagingStateType.MOVING_TO_DESTINATION_PAGE;
			DragState = DragStateType.NONE;
			
			UpdateArrowButtonState();
		}
	}
	
	/// <summary>
	/// Handles the single touch began.
	/// </summary>
	public bool HandleSingleTouchBegan(GameTouch touch)
	{
		// Don't allow board dragging
		if(!_dragAllowed)
		{
			return false;
		}
		
		// Touches that began on the close button are ignored so pressing it does not also drag the
		// board.
		if(_touchState != TouchState.NONE)
		{
			return false;
		}
		
		_moshlingTouchDownPos = touch.adjustedPosition;
		
		_touchDownPos = touch.adjustedPosition;
		_touchDownLastPos = _touchDownPos;
		// PagingState is cleared so a touch stops any page move in progress and the finger takes
		// over.
		DragState = DragStateType.TOUCH_DOWN;
		PagingState = PagingStateType.NONE;
		return true;
	}
	
	/// <summary>
	/// Handles the single touch moved.
	/// </summary>
	/// <param name='touch'>
	/// Touch.
	/// </param>
	public void HandleSingleTouchMoved(GameTouch touch)
	{
		if(_touchState != TouchState.NONE)
		{
			return;
		}
		
		_touchDownPos = touch.adjustedPosition;
	}
	
	/// <summary>
	/// Handles the single touch ended.
	/// </summary>
	/// <param name='touch'>
	/// Touch.
	/// </param>
	public void HandleSingleTouchEnded(GameTouch touch)
	{
		if(_touchState != TouchState.NONE)
		{
			return;
		}
		
		// Release always starts paging to the destination computed in Update; setting paging
		// before clearing the drag state stops DragState from showing the UI until paging
		// finishes.
		PagingState = PagingStateType.MOVING_TO_DESTINATION_PAGE;
		DragState = DragStateType.NONE;
	}
	
	/// <summary>
	/// Handles the single touch canceled.
	/// </summary>
	/// <param name='touch'>
	/// Touch.
	/// </param>
	public void HandleSingleTouchCanceled(GameTouch touch)
	{
		if(_touchState != TouchState.NONE)
		{
			return;
		}
		
		DragState = DragStateType.NONE;
	}
	
	public int touchPriority
	{
		get
		{
			return 0;
		}
	}
	
	public void MoshlingCollectionSetCreated()
	{
		// Only the first set created after NORMAL mode updates the prize hint, so it is not
		// refreshed before the set exists.
		if(_firstLoadOfMoshlingSet)
		{
			UpdatePortraitBoostButton();
			_firstLoadOfMoshlingSet = false;
		}
	}
	
	public void MoshlingCountChanged()
	{
		UpdatePortraitBoostButton();
	}

	public void UpdatePortraitBoostButton()
	{
		MoshlingCollectionSet currentSet = GetCurrentMoshlingCollectionSet();

		if(_RescueMoreRoot != null && currentSet != null)
		{
			// A finished group hides the prize hint; otherwise the text depends on which prizes
			// are above zero, soft only being the fallback.
			if(currentSet.GetNumMoshlingsToCompleteSet() == 0)
			{
				_RescueMoreRoot.SetActive(false);
			}
			else
			{
				if(_RescuePrizeLabel != null && currentSet.MoshlingGroup != null)
				{
					if(currentSet.MoshlingGroup.CollectHardPrize > 0 && currentSet.MoshlingGroup.CollectSoftPrize > 0)
					{
						_RescuePrizeLabel.locaKey = "MOSHLING_ZOO_BOARD_SOFT_AND_HARD";
					}
					else if(currentSet.MoshlingGroup.CollectHardPrize > 0)
					{
						_RescuePrizeLabel.locaKey = "MOSHLING_ZOO_BOARD_HARD";
					}
					else
					{
						_RescuePrizeLabel.locaKey = "MOSHLING_ZOO_BOARD_SOFT";
					}
				}

				_RescueMoreRoot.SetActive(true);
			}
		}
	}
}
