using System;
using UnityEngine;

/// <summary>
/// This class implements the functionality for the helper that describes how to use the boost which is currently applied.
/// It uses the <see cref="Match3.IInGameBoost"/> object to fetch info about the proper description and then displays it next to the bar.
/// </summary>
public class BoostUsageHelper : MonoBehaviour 
{
	// Time to full alpha.
	private const float FADE_TIME = 0.5f;
	private float _hideDelayInterval = 3.0f;
	private float _hideDelay = 0;

	private const float ERROR_SHOW_TIME = 0.6f;

	/// <summary>
	/// The state the panel that is shown above the boost bar can be in.
	/// </summary>
	private enum PanelShowState
	{
		HIDDEN,				// Main panel is hidden.
		SHOWING,			// Main panel is fading in.
		HIDING,				// Main panel is fading out.
		VISIBLE,			// Panel is visible.
	}

	/// <summary>
	/// Reflects which boost the panel is explaining how to use.
	/// </summary>
	private enum ShowingUsageType
	{
		NONE,
		ACTIVE_BOOST,  // The boost that is active we are computing help panel for.
		LOCKED_BOOST,  // The help panel is explaining which boost is the one locked.
	}
	
	/// <summary> Reference to the main panel that contains the description sprite and text containers etc. </summary>
	public UIPanel _mainPanel;
	/// <summary> Reference to collider that should only be enabled when we show explanation to how to use mechanism.</summary>
	public BoxCollider _Collider;
	/// <summary> Reference to the label that contains the description text. </summary>
	public UILabel _textLabel;
	/// <summary> Reference to the BoostLocation object that will should show for an invalid move.</summary>
	public BoostLocation _invalidBoostMove;
	/// <summary> Reference to the BoostLocation object that will show at a selected position. </summary>
	public BoostLocation _boostStepMarker;

	/// <summary> The boost object this panel is currently showing info for. </summary>
	private Match3.IInGameBoost _currentBoost = null;
	/// <summary> The tween object for helping to appear/disappear. </summary>
	private GoTween _panelTween;
	/// <summary>  Internal state to forse redraw at start.</summary>
	private bool _init;

	/// <summary>  The <see cref="PanelShowState"/> this panel is in. </summary>
	private PanelShowState _showState;
	/// <summary> The <see cref="ShowingUsageType"/> this instance is currently showing info about. </summary>
	private ShowingUsageType _showingUsageType;

	/// <summary>
	/// The visibility of the panel. -1 is intentionally not one of the visibilities belonging to the <see cref="Match3.IInGameBoost"/>.
	/// </summary>
	private int _currentBoostVisibility = -1;

	private bool _wantToShowBoostLocked;
	private Match3.BoostType _lockedBoostToExplain;


	/// <summary>
	/// Standard Monobehaviour hook, called just before initial frame is rendered.
	/// </summary>
	private void Start()
	{
		_mainPanel.enabled = false;
		_Collider.enabled = false;
		_mainPanel.alpha = 0.0f;

		_showState = PanelShowState.HIDDEN;
		_init = true;
	}

	public void ShowUnlockedHelper( Match3.BoostType boostType )
	{
		_wantToShowBoostLocked = true;
		_lockedBoostToExplain = boostType;
	}

	/// <summary>
	/// Standard Monobehaviour hook, called each frame to update.
	/// </summary>
	private void Update()
	{
		if ( _init )
		{
			_mainPanel.alpha = 0.0f;
			_currentBoost = null;
			_currentBoostVisibility = -1;
			_showingUsageType = ShowingUsageType.NONE;
			_showState = PanelShowState.HIDDEN;
			_init = false;
		}		

		// First see if we want to take further action.
		// Check if applied boost had changed.
		bool doStateChange = false;
		bool relevantBoostAvailable = false;
		// Polled every frame instead of event driven, so boost changes made by moves as well as by
		// the bar are picked up.
		Match3.IInGameBoost appliedBoost = SingletonBehaviour<Match3.BoostManager>.Instance.CurrentAppliedInGameBoost;
		int currentVisibility = -1;
		if ( appliedBoost != null )
		{
			currentVisibility = GetBoostVisibility( appliedBoost ); 
			// A boost in a phase with no instruction counts as no relevant boost, so the panel
			// hides even though a boost is still applied.
			if ( currentVisibility == -1 )
			{
				doStateChange = true;
				relevantBoostAvailable = false;
			}
			else if ( appliedBoost != _currentBoost || currentVisibility != _currentBoostVisibility )
			{
				doStateChange = true;
				relevantBoostAvailable = true;
			}
		}

		// Also check if previously applied boost was removed without us knowing before now (this can happen if boost is removed with
		// move and not manually through the boost bar.
		if ( _showingUsageType == ShowingUsageType.ACTIVE_BOOST && appliedBoost == null )
		{
			doStateChange = true;
			relevantBoostAvailable = false;
		}

		// Check if we want to display the boost locked instruction.
		if ( _wantToShowBoostLocked && _lockedBoostToExplain != Match3.BoostType.NONE )
		{
			// The key is built from the enum name, so each BoostType needs a matching localisation
			// key.
			_textLabel.locaKey = "BOOST_INSTRUCTION_BODY_" + _lockedBoostToExplain.ToString();
			_showingUsageType = ShowingUsageType.LOCKED_BOOST;
			_wantToShowBoostLocked = false;
			_lockedBoostToExplain = Match3.BoostType.NONE;

			Show();
		}
		// Now act on this.
		else if ( doStateChange )
		{
			// If we got new boost.
			if ( relevantBoostAvailable )
			{
				_showingUsageType = ShowingUsageType.ACTIVE_BOOST;
				UpdateBoost( appliedBoost );
				Show();
								
				// Stored after Show so the next frame sees no change and does not restart the
				// panel.
				_currentBoost = appliedBoost;
				_currentBoostVisibility = currentVisibility;
			}
		}

		// If we have a locked boost explanation active, remove it when delay has passed.
		if ( _showingUsageType == ShowingUsageType.LOCKED_BOOST && Time.time > _hideDelay )
		{
			Hide();
			_currentBoost = null;
			_currentBoostVisibility = -1;
			_showingUsageType = ShowingUsageType.NONE;
		}
		// ...otherwise if we no longer have a boost
		else if ( doStateChange && !relevantBoostAvailable )
		{
			Hide();
			_currentBoost = null;
			_currentBoostVisibility = -1;
			_showingUsageType = ShowingUsageType.NONE;

			// Check if we got a new irrelevant boost.
			_currentBoost = appliedBoost;
			_currentBoostVisibility = currentVisibility;
		}
	}

	public void ShowBoostNotifyError(CommonTypes.Vector2Int tilePosition)
	{
		Vector3 tileBounds = GetTileBoundsInThisSpace(tilePosition, transform);
		_invalidBoostMove.ShowAtPosition(tileBounds, ERROR_SHOW_TIME);
	}
	
	/// <summary>
	/// A marker already showing or appearing is not moved, so a second call for another tile keeps
	/// the first position.
	/// </summary>
	private void ShowTeleportMarkerAtPos(CommonTypes.Vector2Int tilePosition)
	{
		if ( _boostStepMarker.IsVisibleAtLocation() == false )
		{
			Vector3 tileBounds = GetTileBoundsInThisSpace(tilePosition, transform);
			// Negative time keeps the marker up until HideTeleportMarker is called.
			_boostStepMarker.ShowAtPosition(tileBounds, -1.0f);
		}
	}
	
	private void HideTeleportMarker()
	{
		if ( _boostStepMarker.IsVisibleAtLocation() )
		{
			_boostStepMarker.Hide();
		}
	}

	/// <summary>
	/// Gets the tile bounds in baseTransform coordinates.
	/// </summary>
	/// <returns>
	/// The tile bounds in this space.
	/// </returns>
	/// <param name='tilePosition'> Position for the tile we should get coordinates for. </param>
	/// <param name='baseTransform'> Transform which is used as base for our pos.</param>
	protected Vector3 GetTileBoundsInThisSpace(CommonTypes.Vector2Int tilePosition, Transform baseTransform)
	{
		// We only try to find it if we are in game scene.
		if (SingletonBehaviour<Match3Controller>.Instance != null && SingletonBehaviour<Match3Controller>.Instance.GameView != null && SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView != null)
		{
			Match3.BoardView boardView = SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView;
			Match3.TileView tileView = boardView.GetTileViewForPosition(tilePosition);
			if (tileView != null)
			{
				// Get the camera that is in the GameViewRoot, that should only exists in game scene where the tilePosition is a tile coord and not gui.
				Camera gameUnitsCamera = SingletonBehaviour<GameViewRoot>.Instance.GetComponentInChildren<Camera>();
				Camera guiUnitsCamera = SingletonBehaviour<WindowStackController>.Instance._FocusedCamera;

				// Convert world position into screen position. We do this to use different perspectives for the world into gui. (Shouldn't Unity do that automatically?)
				Vector3 tilePosInWorld = tileView._GameObject.transform.position;
				Vector3 tilePosInScreen = gameUnitsCamera.WorldToScreenPoint(tilePosInWorld);
				Vector3 tilePosInWorldCoords = guiUnitsCamera.ScreenToWorldPoint(tilePosInScreen);
				// The result is local to baseTransform, as BoostLocation.ShowAtPosition expects
				// for localPosition.
				Vector3 tilePosInBasespace = baseTransform.InverseTransformPoint(tilePosInWorldCoords);
				return tilePosInBasespace;
			}
		}

		// Falls back to the origin of baseTransform when there is no board or no tile view at that
		// position.
		return Vector3.zero;
	}

	/// <summary>
	/// Hides the main panel.
	/// </summary>
	private void Hide()
	{
		// Set panel state.
		if ( _showState == PanelShowState.SHOWING || _showState == PanelShowState.VISIBLE )
		{
			_showState = PanelShowState.HIDING;
			TweenAlpha( _mainPanel, 0.0f, delegate {
				_showState = PanelShowState.HIDDEN;
				// The panel and collider are disabled only after the fade-out ends, so the panel
				// stays visible while fading.
				_mainPanel.enabled = false;
				_Collider.enabled = false;
			});
		}

		// The marker is hidden even when the panel is already hidden.
		HideTeleportMarker();
	}
	
	/// <summary>
	/// Shows the main panel.
	/// </summary>
	private void Show()
	{
		// Set delay
		_hideDelay = Time.time + _hideDelayInterval;

		// Set panel state.
		if ( _showState == PanelShowState.HIDING || _showState == PanelShowState.HIDDEN )
		{
			_showState = PanelShowState.SHOWING;
			TweenAlpha( _mainPanel, 1.0f, delegate { _showState = PanelShowState.VISIBLE; } );
			// Enabled at once so the fade-in is visible and the collider works during it.
			_mainPanel.enabled = true;
			_Collider.enabled = true;
		}
	}

	/// <summary>
	/// Gets the visibility of an inGameBoost, returns -1 if the boost visibility is of no interest to the instance.
	/// </summary>
	/// <returns>The boost visibility.</returns>
	/// <param name="inGameBoost">In game boost.</param>
	private int GetBoostVisibility(Match3.IInGameBoost inGameBoost)
	{
		// Depending on type, get a description.
		if (inGameBoost is Match3.HammerBoost)
		{
			Match3.HammerBoost hammerBoost = (Match3.HammerBoost)inGameBoost;
			switch (hammerBoost.Phase)
			{
			case Match3.HammerBoost.HammerBoostPhase.NOTHING_SELECTED:
				return (int)hammerBoost.Phase;
			}
		}
		else if (inGameBoost is Match3.TeleportBoost)
		{
			Match3.TeleportBoost teleportBoost = (Match3.TeleportBoost)inGameBoost;
			switch (teleportBoost.Phase)
			{
				case Match3.TeleportBoost.TeleportBoostPhase.NOTHING_SELECTED:
				case Match3.TeleportBoost.TeleportBoostPhase.FIRST_GEM_SELECTED:
					return (int)teleportBoost.Phase;
			}
		}
		else if ( inGameBoost is Match3.LockTileBoost )
		{
			Match3.LockTileBoost lockTileBoost = (Match3.LockTileBoost)inGameBoost;
			switch (lockTileBoost.Phase)
			{
			case Match3.LockTileBoost.LockTileBoostPhase.NOTHING_SELECTED:
				return (int)lockTileBoost.Phase;
			}
		}

		// By default return -1
		return -1;
	}

	/// <summary>
	/// Each phase here must match a phase that GetBoostVisibility reports, otherwise the label
	/// keeps its previous text.
	/// </summary>
	private void UpdateBoost(Match3.IInGameBoost inGameBoost)
	{
		bool showCrumb = false;
		CommonTypes.Vector2Int crumbPosition = CommonTypes.Vector2Int.Zero;
		
		// Depending on type, get a description.
		if (inGameBoost is Match3.HammerBoost)
		{
			Match3.HammerBoost hammerBoost = (Match3.HammerBoost)inGameBoost;
			switch (hammerBoost.Phase)
			{
				case Match3.HammerBoost.HammerBoostPhase.NOTHING_SELECTED:
				_textLabel.locaKey = "BOOST_INSTRUCTIONS_SMASH_01";
				break;
			}
		}
		else if (inGameBoost is Match3.TeleportBoost)
		{
			Match3.TeleportBoost teleportBoost = (Match3.TeleportBoost)inGameBoost;
			switch (teleportBoost.Phase)
			{
			case Match3.TeleportBoost.TeleportBoostPhase.NOTHING_SELECTED:
				_textLabel.locaKey = "BOOST_INSTRUCTIONS_TELEPORT_01";
				break;
			case Match3.TeleportBoost.TeleportBoostPhase.FIRST_GEM_SELECTED:
				showCrumb = true;
				crumbPosition = teleportBoost.FirstPosition;
				_textLabel.locaKey = "BOOST_INSTRUCTIONS_TELEPORT_02";
				break;
			}
		}
		else if ( inGameBoost is Match3.LockTileBoost )
		{
			Match3.LockTileBoost lockTileBoost = (Match3.LockTileBoost)inGameBoost;
			switch (lockTileBoost.Phase)
			{
			case Match3.LockTileBoost.LockTileBoostPhase.NOTHING_SELECTED:
				_textLabel.locaKey = "BOOST_INSTRUCTIONS_LOCK_TILE_01";
				break;
			}
		}

		if (showCrumb)
		{
			ShowTeleportMarkerAtPos(crumbPosition);
		}
		else
		{
			HideTeleportMarker();
		}
	}

	/// <summary>
	/// Helper function to synthesize some tweens.
	/// </summary>
	/// <param name="owner">Owner of the tween, one of them needs to be passed to cancel tweens.</param>
	/// <param name="target">Target for the alpha.</param>
	/// <param name="callback">Callback when completed.</param>
	private void TweenAlpha( object owner, float target, Action callback )
	{ 
		if ( _panelTween != null )
			_panelTween.destroy();

		// Time-scale independent, so the panel still fades when the game is paused or slowed.
		_panelTween = Go.to( owner, FADE_TIME, new GoTweenConfig().floatProp("alpha", target ).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).onComplete( ( tween ) => { callback(); } ) );
	}
}
