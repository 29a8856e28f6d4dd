/*
 * Slides a bar of boost buttons on and off screen and decides which buttons appear in which slot
 * for the current level. UpdateBoostButtonStates waits for the match controller, initialises all
 * five buttons against the boost manager and puts hammer, teleport and shuffle in slots 0 to 2.
 * OnGameShown then adds the shield and lock-tile buttons depending on the level description.
 * Showing and hiding move the holder's local y between per-orientation targets, either instantly
 * or by tween. A four-state visibility value lets a show interrupt a hide and the reverse.
 */
using UnityEngine;

public class InGameBoostHolder : SingletonBehaviour<InGameBoostHolder> {

	/// <summary>
	/// SHOWING and HIDING mean _visibilityTween is running. HIDDEN and VISIBLE mean no tween is
	/// held.
	/// </summary>
	private enum VisibilityState {
		HIDDEN,
		SHOWING,
		VISIBLE,
		HIDING
	}

	/// <summary>
	/// Target local y values for each orientation. GetHiddenPos and GetVisiblePos keep the current
	/// x and z and replace only y.
	/// </summary>
	private const float PORTRAIT_HIDDEN_Y_POS = -54f;
	private const float PORTRAIT_VISIBLE_Y_POS = 138f;

	private const float LANDSCAPE_HIDDEN_Y_POS = 80f;
	private const float LANDSCAPE_VISIBLE_Y_POS = 0f;

	private const float HIDE_TIME = 0.4f;
	private const float SHOW_TIME = 0.4f;

	public Match3.BoostButton _HammerButton;
	public Match3.BoostButton _ShuffleButton;
	public Match3.BoostButton _TeleportButton;
	public Match3.BoostButton _ShieldButton;
	public Match3.BoostButton _LockTileButton;

	/// <summary>
	/// Anchors whose local positions are copied onto buttons. Indices 0 to 4 are read, so a boss
	/// level with a lockable spawner needs at least five entries.
	/// </summary>
	[SerializeField]
	private GameObject[] _boostSlots;

	/// <summary>
	/// Starts HIDDEN to match the instant hide done in Awake.
	/// </summary>
	private VisibilityState _visibilityState = VisibilityState.HIDDEN;
	private GoTween _visibilityTween;

	/// <summary>
	/// Starts true, so a first SetBoostButtonsEnabled(true) changes nothing.
	/// </summary>
	private bool _boostsEnabled = true;
	
	protected override void Awake() {
		base.Awake ();
		// Instant hide, so the holder starts inactive at its hidden position.
		HideBoostButtons(false);
	}
		
	public void UpdateBoostButtonStates() {
		DependableSingleton<Match3Controller>.WhenReady(() => {
			_ShuffleButton.Init( SingletonBehaviour<Match3.BoostManager>.Instance);
			_TeleportButton.Init( SingletonBehaviour<Match3.BoostManager>.Instance);
			_HammerButton.Init(SingletonBehaviour<Match3.BoostManager>.Instance);		
			_ShieldButton.Init ( SingletonBehaviour<Match3.BoostManager>.Instance );
			_LockTileButton.Init( SingletonBehaviour<Match3.BoostManager>.Instance );


			_HammerButton.gameObject.SetActive(true);
            _HammerButton.gameObject.transform.localPosition = _boostSlots[0].transform.localPosition;

			_TeleportButton.gameObject.SetActive(true);
			_TeleportButton.gameObject.transform.localPosition = _boostSlots[1].transform.localPosition;

			_ShuffleButton.gameObject.SetActive(true);
 			_ShuffleButton.gameObject.transform.localPosition = _boostSlots[2].transform.localPosition;

			// Shield and lock-tile stay off here. OnGameShown turns them on once a level
			// description exists.
			_ShieldButton.gameObject.SetActive(false);
			_LockTileButton.gameObject.SetActive( false );
			
			// Without a level description yet, the slot decision waits for the controller's
			// OnGameShown event. Otherwise it runs now.
			if(SingletonBehaviour<Match3Controller>.Instance.LevelDescription == null) {
				SingletonBehaviour<Match3Controller>.Instance.OnGameShown += OnGameShown;
			} else {
				OnGameShown();
			}
		});
	}
	
	void OnGameShown() {
		bool isBossBattle = SingletonBehaviour<Match3Controller>.Instance.LevelDescription.IsBossBattle;
		_ShieldButton.gameObject.SetActive( isBossBattle );
		if( isBossBattle ) {
			_ShieldButton.gameObject.transform.localPosition = _boostSlots[3].transform.localPosition;
		}

		bool hasLockableSpawner = LevelContainsLockableSpawner();
		_LockTileButton.gameObject.SetActive( hasLockableSpawner );
		if( hasLockableSpawner ) {
			// Lock-tile takes slot 3 unless the shield already has it. For example, a boss battle
			// with a lockable spawner puts the shield in slot 3 and lock-tile in slot 4.
			int slotIdx = isBossBattle ? 4 : 3;
			_LockTileButton.gameObject.transform.localPosition = _boostSlots[slotIdx].transform.localPosition;
		}
	}


	/// <summary>
	/// Returns true at the first glump-spawner tile or creep-spawner gem. It returns false when
	/// neither array holds one, including when both are empty.
	/// </summary>
	bool LevelContainsLockableSpawner(){
		int[] tileData = SingletonBehaviour<Match3Controller>.Instance.LevelDescription.LevelTileData;
		foreach (int tileID in tileData) {
			if (Match3.TileUtil.IsGlumpSpawner((Match3.TileType)tileID))
				return true;
		}

		int [] gemIDs = SingletonBehaviour<Match3Controller>.Instance.LevelDescription.GemData;
		foreach(int gemID in gemIDs){
			Match3.GemType type = Match3.GemType.NONE;
			Match3.GemColor color = Match3.GemColor.NOT_APPLICABLE;
			// Each gem ID is a bitmask holding type and colour. Only the decoded type is checked.
			Match3.GemUtils.GetGemTypeColorFromBitmask(gemID, out type, out color);
			if (type == Match3.GemType.CREEP_SPAWNER)
				return true;
		}

		return false;
	}

	Vector3 GetHiddenPos() {
		switch (DeviceManager.Instance.Orientation) {
		case DeviceManager.OrientationType.LANDSCAPE:
			return new Vector3( this.transform.localPosition.x, LANDSCAPE_HIDDEN_Y_POS, this.transform.localPosition.z );
		case DeviceManager.OrientationType.PORTRAIT:
			return new Vector3( this.transform.localPosition.x, PORTRAIT_HIDDEN_Y_POS, this.transform.localPosition.z );
		}
		// An orientation outside both cases falls through to the zero vector.
		return Vector3.zero;	// This should never happen
	}
	
	Vector3 GetVisiblePos() {
		switch (DeviceManager.Instance.Orientation) {
		case DeviceManager.OrientationType.LANDSCAPE:
			return new Vector3( this.transform.localPosition.x, LANDSCAPE_VISIBLE_Y_POS, this.transform.localPosition.z );
		case DeviceManager.OrientationType.PORTRAIT:
			return new Vector3( this.transform.localPosition.x, PORTRAIT_VISIBLE_Y_POS, this.transform.localPosition.z );
		}
		return Vector3.zero;	// This should never happen
	}

	/// <summary>
	/// Destroys the running tween and clears the reference, so the state checks in show and hide
	/// see no tween.
	/// </summary>
	private void KillTween() {
		if (_visibilityTween != null) {
			_visibilityTween.destroy();
			_visibilityTween = null;
		}
	}

	private void ShowComplete() {
		KillTween ();
		_visibilityState = VisibilityState.VISIBLE;
	}

	private void HideComplete() {
		KillTween ();
		_visibilityState = VisibilityState.HIDDEN;
		// Deactivating at the end of an animated hide matches the instant hide path.
		gameObject.SetActive(false);
	}

	public void ShowBoostButtons( bool animated )
	{
		if (animated) {
			// Activated before tweening so the slide is visible. If already SHOWING or VISIBLE,
			// nothing else happens.
			gameObject.SetActive( true );
			// Interrupt a hide
			if (_visibilityState == VisibilityState.HIDING) {
				// Resetting to HIDDEN lets the next check start a show tween from wherever the
				// hide stopped.
				KillTween ();
				_visibilityState = VisibilityState.HIDDEN;
			}
			// OK, now show me
			if (_visibilityState == VisibilityState.HIDDEN) {
				_visibilityState = VisibilityState.SHOWING;
				_visibilityTween = Go.to( transform, SHOW_TIME, new GoTweenConfig()
				                         .vector3Prop("localPosition", GetVisiblePos())
				                         .onComplete((tween) => ShowComplete() )
				                         );
			}
		} else {
			// The tween is killed first so its onComplete cannot later overwrite the state set
			// here.
			KillTween();
			transform.localPosition = GetVisiblePos();
			gameObject.SetActive(true);
			_visibilityState = VisibilityState.VISIBLE;
		}
	}
	
	public void HideBoostButtons( bool animated )
	{
		if (animated) {
			// Interrupt a show
			if (_visibilityState == VisibilityState.SHOWING) {
				KillTween ();
				_visibilityState = VisibilityState.VISIBLE;
			}
			if (_visibilityState == VisibilityState.VISIBLE) {
				_visibilityState = VisibilityState.HIDING;
				_visibilityTween = Go.to( transform, HIDE_TIME, new GoTweenConfig()
				                         .vector3Prop("localPosition", GetHiddenPos())
				                         .onComplete((tween) => HideComplete() )
				                         );
			}
		} else {
			KillTween();
			transform.localPosition = GetHiddenPos();
			gameObject.SetActive(false);
			_visibilityState = VisibilityState.HIDDEN;
		}
	}

	public void SetBoostButtonsEnabled( bool enabled )
	{
		// Repeated values return early, so buttons are only touched on a real change.
		if (enabled == _boostsEnabled)
			return;
		_boostsEnabled = enabled;
		_ShuffleButton.SetEnabled(enabled);
		_TeleportButton.SetEnabled(enabled);
		_HammerButton.SetEnabled(enabled);
		_ShieldButton.SetEnabled(enabled);
		_LockTileButton.SetEnabled(enabled);
	}
}
