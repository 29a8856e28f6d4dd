/*
 * Handles board touch input for a match-3 game, along with AI moves and the pre-level boost flow.
 * A swap happens in one of two ways. A tap selects a gem and a second tap on an adjacent gem swaps
 * them, or a TileDragDetector created at touch-down reports a drag and the start tile is swapped
 * with its neighbour. _currentTouchDownGem and _tileDragDetector are shared by all the touch
 * handlers. Start must run first to register with the touch manager and store the model. After the
 * board intro, boost selection runs and only then re-enables touch handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Opencoding.CommandHandlerSystem;

using Match3;

public class TouchableGameComponent : IMatch3ControllerComponent, GameSingleTouchableInterface
{
	private const bool ALLOW_TOUCH_SWAP = true;
	
	/// <summary>
	/// This holds the latest list from NewPossibleMatchesEvent, and AI moves always take its first
	/// entry.
	/// </summary>
	private IList<PossibleMatchInfo> _possibleMatches;
	
	private bool _AIPlayForHuman = false; // if set, the AI will play for the human player
	
	[CommandHandler(Description = "If set to true, the AI will play for the human player")]
	public bool AIPlayForHuman
	{
		get { return _AIPlayForHuman; }
		set { _AIPlayForHuman = value; }
	}
	
	public bool IsAITurn { get; private set; }
	
	/// <summary>
	/// Only player id 0 counts as human, and any other id is AI.
	/// </summary>
	public bool IsAIPlayer(PlayerRef playerRef)
	{
		return playerRef.PlayerId != 0;
	}
	
	/// <summary>
	/// Every touch-down, move and release handler refuses input while this is true.
	/// </summary>
	public bool IsAIDoingMove
	{
		get
		{
			// IsAITurn will always be true during the cutscene, AIPlayForHuman only while queued up
			return IsAITurn || AIPlayForHuman;
		}
	}
	
	public GameView GameView { get; set; }
    public LevelDescription LevelDescription { get; set; }
    public GameVisuals GameVisuals { get; set; }
	
	/// <summary>
	/// A new detector is made on each accepted touch-down and fed by HandleSingleTouchMoved. The
	/// release and cancel handlers clear it.
	/// </summary>
	TileDragDetector _tileDragDetector = null;

	// The Match3Model, used for swapping tiles:
	ModelInterface _modelInterface;

	/// <summary>
	/// The callback passed to Start, which the AI uses to carry out a chosen match.
	/// </summary>
	System.Action<Match3.PossibleMatchInfo> _delayedSwap;
	/// <summary>
	/// The gem picked by a tap is kept across touches so the next tap can complete a swap. It is
	/// null when nothing is selected.
	/// </summary>
	GemView _currentTouchDownGem;
	/// <summary>
	/// This is true from Start until Stop, and it gates the touch handlers.
	/// </summary>
	bool _touchesPermitted = true;

	public void Start( Match3.ModelInterface modelInterface, Action<PossibleMatchInfo> StartDelayedSwap ) {
		_modelInterface = modelInterface;
		_delayedSwap = StartDelayedSwap;
		_touchesPermitted = true;
		
        SingletonBehaviour<GameTouchManager>.Instance.AddSingleTouchTarget( this );
	}
	
	public void Stop()
	{
		_touchesPermitted = false;

        // The null check lets Stop run even when no touch manager instance exists.
        if (SingletonBehaviour<GameTouchManager>.Instance != null)
        {
		    SingletonBehaviour<GameTouchManager>.Instance.RemoveSingleTouchTarget(this);
        }
	}
	
	public void Update ( float deltaTime ) {
        // While a board-input boost is active, any tap selection is cleared each frame, so the
        // selection cannot carry into the boost's tap handling.
        if ((SingletonBehaviour<BoostManager>.Instance.BoardInputBoostIsApplied() != null) && (_currentTouchDownGem != null))
        {
            SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView.DeselectTile();
            _currentTouchDownGem = null;
        }
	}
	
	public void LevelComplete( ) {
	}
	
	public void ModelChangedEventDelegate( ModelChangedEvent modelChangedEvent ) {}
	
	/// <summary>
	/// When the active player changes to an AI player, or AIPlayForHuman is set, the first possible
	/// match is swapped. A new possible-match list triggers a move only with AIPlayForHuman and a
	/// non-empty list.
	/// </summary>
	public void ModelChangedEventViewed( ModelChangedEvent modelChangedEvent ) {
		if( modelChangedEvent is ActivePlayerChangedEvent ) {
			ActivePlayerChangedEvent player = (ActivePlayerChangedEvent)modelChangedEvent;
			IsAITurn = IsAIPlayer( player.NewActivePlayer );
			if( IsAITurn || _AIPlayForHuman ) {
				_delayedSwap( _possibleMatches.First() );
			}
		} else if( modelChangedEvent is NewPossibleMatchesEvent ) {
			_possibleMatches = ((NewPossibleMatchesEvent)modelChangedEvent).PossibleMatches;
			if( _AIPlayForHuman && _possibleMatches.Count > 0) {
				_delayedSwap( _possibleMatches.First() );
			}
		}
	}

	/// <summary>
	/// Touches are refused while the board animates. A null InteractiveTiles means every tile is
	/// allowed, and otherwise only the listed positions are.
	/// </summary>
	bool IsTileInteractionAllowed(CommonTypes.Vector2Int tilePosition)
	{
		if (SingletonBehaviour<Match3Controller>.Instance.IsAnimatingBoard)
		{
			return false;
		}
		
		if (SingletonBehaviour<Match3Controller>.Instance.InteractiveTiles == null)
		{
			return true;
		}
		
		if (SingletonBehaviour<Match3Controller>.Instance.InteractiveTiles.Contains(tilePosition))
		{
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Returns false to decline a blocked touch. Otherwise it returns true, even when no selection
	/// change was made.
	/// </summary>
	public bool HandleSingleTouchBegan(GameTouch touch)
	{
		// Disable during input
		if (_touchesPermitted == false || IsAIDoingMove )
		{
			return false;
		}
		
		// Determine the model tile position from the screen position.
		CommonTypes.Vector2Int modelTilePos = SingletonBehaviour<GameViewCamera>.Instance.GetModelPositionFromScreenPosition(touch.screenPosition);
		
		if (IsTileInteractionAllowed(modelTilePos) == false)
		{
			return false;
		}
		
		// The drag detector is created even when the tap-selection logic below is skipped.
		_tileDragDetector = new TileDragDetector(touch.screenPosition, modelTilePos);
		_tileDragDetector.dragOccurred += this.DragOccurred;

        bool shouldHandleTouch = ((SingletonBehaviour<Match3Controller>.Instance != null) &&
                                  (SingletonBehaviour<Match3Controller>.Instance.GameView != null) &&
                                  (SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView != null) &&
                                  (SingletonBehaviour<BoostManager>.Instance.BoardInputBoostIsApplied() == null)
                                 );

		if (shouldHandleTouch)
        {
			// The previous gem is released visually first, but it stays selected for the adjacency
			// test below.
			if(_currentTouchDownGem != null)
			{
				_currentTouchDownGem.TouchDown(false);
			}
			
			if(IsGemPositionInBounds(modelTilePos) == true)
			{
				GemView gem = SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView.GetGemViewAtGridPosition(modelTilePos);
                TileView tile = SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView.GetTileViewForPosition(modelTilePos);

				// Second tap: if (2,3) is selected and (2,4) is tapped and adjacent,
				// SwapGem((2,3),(2,4)) runs with the earlier gem first, and the selection is
				// cleared.
				if(_currentTouchDownGem != null && gem != null && BoardUtils.AreTilesAdjacent(_currentTouchDownGem.ModelPosition, gem.ModelPosition))
				{
					SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView.DeselectTile();
					
					gem.TouchDown(true);
					_modelInterface.SwapGem(_currentTouchDownGem.ModelPosition, gem.ModelPosition);
					
					_currentTouchDownGem = null;
				}
                else if (gem == null || tile == null || !Match3.GemUtils.CanBeSwappedByPlayer(gem.GemInfo.Type) || !Match3.TileUtil.CanBeSwappedByPlayer(tile.TileType))
                {
                    // dont select (test case: this gem could be busy for some reason)
					SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView.DeselectTile();
					_currentTouchDownGem = null;
                }
                else
                {
                    _currentTouchDownGem = gem;

                    if (_currentTouchDownGem != null)
                    {
                        SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView.SetSelectedTile(_currentTouchDownGem.ModelPosition);
                        _currentTouchDownGem.TouchDown(true);
                    }
                    
                }
			
			}
			else
			{
				SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView.DeselectTile();
				_currentTouchDownGem = null;
			}
			
        }
		
		return true;
	}
	
	/// <summary>
	/// Checks only the row against the board's visible bounds, inclusive at both ends, and never
	/// the column. It returns false when no board view exists.
	/// </summary>
	private bool IsGemPositionInBounds(CommonTypes.Vector2Int position)
	{
		BoardView boardView = null;
		
		if (SingletonBehaviour<Match3Controller>.Instance != null && SingletonBehaviour<Match3Controller>.Instance.GameView != null
			&& SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView != null)
		{
			boardView = SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView;
		
			if (position.y < boardView.MinVisibleBounds.y || position.y > boardView.MaxVisibleBounds.y)
			{
				return false;
			}
			
			return true;
		}
		return false;
	}

	/// <summary>
	/// A drag cancels any tap selection, then swaps the start tile with the neighbour in the drag
	/// direction. The start tile was checked at touch-down, and here only the target is checked.
	/// </summary>
	void DragOccurred(TileDragDetector dragData, CommonTypes.Direction direction)
	{
		// early out if a boost is playing
        if ((SingletonBehaviour<BoostManager>.Instance.BoardInputBoostIsApplied() != null) || (_touchesPermitted == false) )
        {
			return;
        }

		if (IsAIDoingMove)
		{
			return;
		}
		
		if(_currentTouchDownGem != null)
		{
			_currentTouchDownGem.TouchDown(false);
			SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView.DeselectTile();
			_currentTouchDownGem = null;
		}
		
		CommonTypes.Vector2Int swapPos = BoardUtils.GetOffsetFromDirection(direction);
		CommonTypes.Vector2Int swapTilePos = dragData.ModelPositionDragStartedOn + swapPos;
		
		if (IsTileInteractionAllowed(swapTilePos) == false)
		{
			return;
		}
		
		_modelInterface.SwapGem(dragData.ModelPositionDragStartedOn, swapTilePos);
	}
	
	public void HandleSingleTouchMoved(GameTouch touch)
	{
		if (_touchesPermitted == false || IsAIDoingMove)
		{
			return;
		}
		
		if(_tileDragDetector != null)
			_tileDragDetector.UpdatePosition(touch.screenPosition);
	}
	
	public void HandleSingleTouchEnded(GameTouch touch)
	{
		if (_touchesPermitted == false || IsAIDoingMove)
		{
			return;
		}
		
		CommonTypes.Vector2Int modelTilePos = SingletonBehaviour<GameViewCamera>.Instance.GetModelPositionFromScreenPosition(touch.screenPosition);
		
		if (IsTileInteractionAllowed(modelTilePos) == false)
		{
			return;
		}


        // While a board-input boost is active, the release position, its gem and its tile go to
        // the boost instead of being used for a swap.
        if (SingletonBehaviour<BoostManager>.Instance.BoardInputBoostIsApplied() != null)
        {
            GemView gem = SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView.GetGemViewAtGridPosition(modelTilePos);
            TileView tile = SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView.GetTileViewForPosition(modelTilePos);

            SingletonBehaviour<BoostManager>.Instance.BoardInputBoostIsApplied().BoardTouch(modelTilePos, gem, tile);
        }
		
		// An open tutorial view is told about the board touch.
		if (SingletonBehaviour<TutorialManager>.Instance != null && SingletonBehaviour<TutorialView>.Instance != null && SingletonBehaviour<TutorialView>.Instance.IsOpen())
        {
            SingletonBehaviour<TutorialView>.Instance.BoardTouch();
        }

		// The detector is dropped on release so a later move event cannot fire a drag for a
		// finished touch. A release on the selected gem keeps it selected for a two-tap swap.
		_tileDragDetector = null;
		if(_currentTouchDownGem != null && _currentTouchDownGem.ModelPosition != modelTilePos)
		{
			_currentTouchDownGem.TouchDown(false);
			SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView.DeselectTile();
			_currentTouchDownGem = null;
		}
	}
	
	public void HandleSingleTouchCanceled(GameTouch touch)
	{
		// A cancel clears the selection and the detector without the permission checks that the
		// other handlers use.
		_tileDragDetector = null;
		if(_currentTouchDownGem != null)
		{
			_currentTouchDownGem.TouchDown(false);
			SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView.DeselectTile();
			_currentTouchDownGem = null;
		}
	}
	
	public int touchPriority
	{
		// A constant priority of 0 is reported to the touch manager.
		get { return 0; }
	
	}
	
	public void BoardIntroComplete()
	{
        // The selection UI opens when any boost type is unlocked or an unseen pre-level tutorial
        // exists. It calls PreBoostSelecionComplete when closed, and otherwise that call is made
        // directly.
        TutorialData unseenTutorial = SingletonBehaviour<TutorialManager>.Instance.GetUnseenTutorial(LevelDescription.UniqueLevelName, TutorialData.TutorialDataTrigger.OPEN_PRE_LEVEL_UI);
        if ((SingletonBehaviour<TutorialManager>.Instance.BoostTypesUnlocked.Count > 0) || (unseenTutorial != null))
        {
            SingletonBehaviour<TopBarWindow>.Instance.ForceDisableButtons = true;
            SingletonBehaviour<GameVisuals>.Instance._GameHUD.ShowBackgroundFader();
            BoostSelectionUI.SetupAndOpen(LevelDescription, PreBoostSelecionComplete);
        }
        else
        {
            PreBoostSelecionComplete();
        }
	}

    private void PreBoostSelecionComplete()
    {
        // Touches are re-enabled before the optional shield purchase screen opens over the board.
        BoostSelectionComplete();

        if (ShouldShowBuyShieldBoosts())
        {
            ShowBuyShieldBoostScreen();
        }
    }

    private void BoostSelectionComplete()
    {
        SingletonBehaviour<TopBarWindow>.Instance.ForceDisableButtons = false;
        SingletonBehaviour<GameVisuals>.Instance._GameHUD.HideBackgroundFader();
        
        SingletonBehaviour<BoostManager>.Instance.ApplyBoostLevelModifiers();

		GameView.BoostsSelected();
		// Touch handling starts only here, after the boost choice has been applied.
		SingletonBehaviour<GameTouchManager>.Instance.StartHandlingTouches();
		// The back key, switched off while the level was set up, works again with the touches.
		if (SingletonBehaviour<BackButtonHandler>.Instance != null)
			SingletonBehaviour<BackButtonHandler>.Instance.Enabled = true;
    }

    private void ShowBuyShieldBoostScreen()
    {
        BoostButton shieldButton = SingletonBehaviour<InGameBoostHolder>.Instance._ShieldButton;
        shieldButton.SetEnabled(true);
        shieldButton.BuyMore(shieldButton.gameObject);
    }

    /// <summary>
    /// All four must hold: the feature is unlocked, the level is a boss battle, there is no unseen
    /// pre-level tutorial, and the persistent shield boost is unlocked.
    /// </summary>
    private bool ShouldShowBuyShieldBoosts()
    {
        bool unlocked = SelfInstantiatingSingleton<FeatureUnlockManager>.Instance.ShowShieldPurchaseBeforeBoss;

        bool isBossBattle = Match3Controller.Instance.LevelDescription.IsBossBattle;

        bool isThereUnseenTutorialForPreBoardShield = (TutorialManager.Instance.GetUnseenTutorial(this.LevelDescription.UniqueLevelName, TutorialData.TutorialDataTrigger.OPEN_PRE_LEVEL_UI) == null);

        bool hasLearnedShields = TutorialManager.Instance.IsBoostUnlocked(BoostType.PERSISTENT_SHIELD);

        return (unlocked && isBossBattle && isThereUnseenTutorialForPreBoardShield && hasLearnedShields);
    }

	/// <summary>
	/// The base component posts both leaderboard results and recordings, and subclasses can
	/// override either.
	/// </summary>
	public virtual bool ShouldPostLeaderboard()
	{
		return true;
	}
	
	public virtual bool ShouldPostRecording()
	{
		return true;
	}
}
