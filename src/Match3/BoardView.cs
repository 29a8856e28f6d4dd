/*
 * Presents a match-3 board model as animated gem and tile views. The model reaches it through
 * OnBoardChangedEvent and OnGameChangedEvent. OnBoardChangedEvent picks a handler by the event's
 * runtime type and hands it a completion callback to run when the visuals for that event are done.
 * Shared dictionaries map model gem and tile refs to their views, and handlers keep them in step
 * when gems are replaced or reshuffled. Nuke and glump removals are held back during a frame and
 * flushed in BoardViewFrameVisuallyBegan. Update, called each frame, ticks every view, removes
 * finished gems, plays idle shine waves and times the hint. Subclasses supply layout, scaling, gem
 * creation and removal.
 */
using CommonTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Match3
{
	/// <summary>
	/// OnBoardChangedEvent and OnGameChangedEvent are the two entry points from the model. Most
	/// Process* methods are virtual hooks that subclasses extend, and the abstract members at the
	/// end are the layout and view factory work each subclass must supply.
	/// </summary>
	public abstract class BoardView : IDisposable, BoardEventSystem.BoardEventListener
	{
        #region Game Lifecycle
        /// <summary>
        /// Duration in seconds of the scale-up tween that pops in gems spawned by special gems or
        /// special spawns.
        /// </summary>
        protected const float FRAME_LENGTH = .15f;
		protected const float SHUFFLE_TIME = 1f;
		/// <summary>
		/// Seconds after the last board event, counted from ResetHint, before ShowHint runs.
		/// </summary>
		protected const float TIME_BEFORE_HINT_SHOWN = 6.0f;
		/// <summary>
		/// Seconds after a hint animation finishes before the next hint is due.
		/// </summary>
		protected const float TIME_BETWEEN_HINT_REPEATS = 3.0f;
		/// <summary>
		/// Peak movement speed reached by GetCurrentMovementSpeed. Speed ramps linearly from 0 up
		/// to this value over MAX_ACCELERATION_TIME seconds.
		/// </summary>
		protected const float ACCELERATION = 30f;
		protected const float MAX_ACCELERATION_TIME = 1.0f;
		protected const float DELAY_BEFORE_FIRST_BANANA_SPAWN = 1.0f;
		/// <summary>
		/// Seconds without a swap or match before the diagonal idle shine starts. _timeSinceAction
		/// starts at this value, so the first Update after construction starts an idle wave
		/// straight away.
		/// </summary>
		protected const float TIME_OF_INACTIVITY_TO_SHOW_IDLE = 10.0f;
		/// <summary>
		/// Time.time of the last ResetAcceleration; GetCurrentMovementSpeed measures the ramp from
		/// here.
		/// </summary>
		protected float _accelerationStartTime = 0;
		/// <summary>
		/// Indexed [x, y]. Entry [0, 0] is the top-left reference that every pixel-to-grid
		/// conversion in this class measures from, so it must exist. Null entries are skipped by
		/// Update.
		/// </summary>
		protected TileView[,] _tileViews = null;
		/// <summary>
		/// Model tile refs indexed [x, y], read through GetTileRefForPosition and
		/// UpdateVisibleTiles. Cells with no tile hold null.
		/// </summary>
		protected TileRef[,] _tileRef = null;

		/// <summary>
		/// Non-empty tile refs inside the visible bounds, rebuilt by UpdateVisibleTiles.
		/// </summary>
		protected List<TileRef> _visibleTiles = new List<TileRef>();
		/// <summary>
		/// Same refs as _visibleTiles, held as keys for fast lookup. The int value is always 0 and
		/// carries no meaning.
		/// </summary>
		protected Dictionary<TileRef, int> _visibleTilesDictionary = new Dictionary<TileRef, int>();
		protected List<GemView> _gemViews = new List<GemView>();
		/// <summary>
		/// Key for finding the view of a model gem. Replace and reshuffle handlers remove the old
		/// ref and add the new one so that a reused view stays reachable.
		/// </summary>
		protected Dictionary<GemRef, GemView> _modelToViewGemMapping = new Dictionary<GemRef, GemView>();
		protected Dictionary<TileRef, TileView> _modelToViewTileMapping = new Dictionary<TileRef, TileView>();
		/// <summary>
		/// Set by ShowVisibleTiles. While true, a visible-bounds change calls ShowVisibleTiles
		/// again.
		/// </summary>
		protected bool _showVisibleTiles = false;
        /// <summary>
        /// Width and height in cells. It limits MaxVisibleBounds and sets the sizes and idle wave
        /// lengths.
        /// </summary>
        protected CommonTypes.Size2DInt _gridSize = CommonTypes.Size2DInt.Zero;
		protected Vector2Int _minVisibleBounds = CommonTypes.Vector2Int.Zero;
		protected Vector2Int _maxVisibleBounds = CommonTypes.Vector2Int.Zero;
		/// <summary>
		/// Pixel position of the grid's top-left corner. Pixel y decreases as the grid row index
		/// grows.
		/// </summary>
		protected Vector2 _tilesStartPosition = Vector2.zero;
		protected float _tileMargin = 0.0f;
		/// <summary>
		/// Time.time at which the next hint is due. A negative value means no hint is pending, for
		/// example while hint tweens are playing.
		/// </summary>
		protected float _timeToShowHint = -1;
		/// <summary>
		/// True once a swap this turn has begun, so FirstSwapCompleted is chained only once per
		/// turn. TurnEnded clears it.
		/// </summary>
		protected bool _firstSwapStarted = false;
		protected bool _firstSwapCompleted = false;
		/// <summary>
		/// Actions queued by WhenFirstSwapCompleted, run and cleared by FirstSwapCompleted.
		/// </summary>
		protected List<Action> _onFirstSwapCompletedCallbacks = new List<Action>();
		/// <summary>
		/// Tweens playing the current hint. ResetHint rewinds and destroys them.
		/// </summary>
		protected List<GoTween> _activeHintTweens = new List<GoTween>();
		/// <summary>
		/// Spawn pop-in tweens, destroyed on Dispose.
		/// </summary>
		protected List<GoTween> _activeTweens = new List<GoTween>();
        /// <summary>
        /// Latest list from NewPossibleMatchesEvent. ShowHint animates its first entry.
        /// </summary>
        protected IList<PossibleMatchInfo> _possibleMatches = null;
		/// <summary>
		/// Scratch list reused by Update to hold gem views flagged ReadyToDestroy.
		/// </summary>
		protected List<GemView> _gemsToRemove = new List<GemView>();
        protected Moshling _moshlingReward = null;
		protected bool _needToUpdateClippedView = false;
		protected bool _continuallyNeedsToUpdateClippedView = false;
		/// <summary>
		/// Set and cleared by StartBoardScroll and StopBoardScroll.
		/// </summary>
		protected bool _boardIsScrolling = false;
        /// <summary>
        /// Current idle wave stage: a column, a diagonal or a ripple ring, depending on
        /// _idleTransitionType.
        /// </summary>
        protected int _idleTransitionIndex = 0;
        /// <summary>
        /// Number of stages in the current idle wave, set by StartIdleAnimations.
        /// </summary>
        protected int _idleTransitionMaxCount;
        protected float _timeBetweenTransitionStages = 0.0f;
        /// <summary>
        /// True while an idle wave is advancing stage by stage in Update.
        /// </summary>
        protected bool _idleTransitionOcurring = false;
        /// <summary>
        /// Seconds since the last swap or match. While a wave runs it is reused as the timer
        /// between stages.
        /// </summary>
        protected float _timeSinceAction = TIME_OF_INACTIVITY_TO_SHOW_IDLE;
        protected IdleTransitionType _idleTransitionType = IdleTransitionType.TOPLEFT_TO_BOTTOMRIGHT;
        /// <summary>
        /// Grid cell the ripple wave spreads from, set by RippleFromGem.
        /// </summary>
        private Vector2Int _idleRippleStart = CommonTypes.Vector2Int.Zero;
        /// <summary>
        /// Destructive-move removals of HOME_TARGET gems, waiting to be paired with the move of the
        /// gem that caused them. Cleared at frame start and flushed at BoardViewFrameVisuallyBegan.
        /// </summary>
        private List<GlumpGemEventHolder> _glumpEventHolders = new List<GlumpGemEventHolder>();
		protected PlayerRef _currentPlayer;
        /// <summary>
        /// Nuke and super nuke removals, together with the child removals they triggered, collected
        /// during a frame.
        /// </summary>
        private List<SpecialGemEventHolder> _specialGemEvents = new List<SpecialGemEventHolder>();
        /// <summary>
        /// Grid position whose tile OpenHomeDoor opens and which the Home-mode collection animation
        /// targets.
        /// </summary>
        protected CommonTypes.Vector2Int _homeBoardPosition;
        protected LevelDescription.LevelModeType _levelMode;
        /// <summary>
        /// Set by BossModeMachanicsBeginning and cleared by BossModeMechanicEnding or
        /// ResetForRetry. While true, several board events wait for the boss pop-in animation
        /// before they are shown.
        /// </summary>
        protected bool _bossMode = false;
        /// <summary>
        /// Width and height of the occupied bounding box found by CalculateBoardBounds.
        /// </summary>
        protected int _actualWidth;
        protected int _actualHeight;

        /// <summary>
        /// Starts with an empty delegate, so it can be raised without a null check. Raised with the
        /// new top visible row.
        /// </summary>
        public event Action<int> TopRowChanged = delegate { };

        /// <summary>
        /// Hints are enabled by default. No intro is marked as playing.
        /// </summary>
        public BoardView()
        {
            IntroIsHappening = false;
            ShouldShowHint = true;
        }

        public bool IntroIsHappening { get; set; }

        /// <summary>
        /// Flags the clipped view for refresh. StopBoardScroll sets the same flag.
        /// </summary>
        public void SetViewDirty()
        {
            _needToUpdateClippedView = true;
        }

        #region Scroll Calls
        public void StartBoardScroll()
        {
            _boardIsScrolling = true;
        }

        /// <summary>
        /// Ends a scroll and clears xOffset. In Dig mode every gem is shown in full colour
        /// (desaturation 0) only when the top visible row is 0, and fully desaturated (1)
        /// otherwise.
        /// </summary>
        public void StopBoardScroll()
        {
            _boardIsScrolling = false;
            _needToUpdateClippedView = true;
            this.xOffset = 0f;

            if (this._levelMode == LevelDescription.LevelModeType.Dig)
            {
                foreach (GemView view in _gemViews)
                {
                    view.SetDesaturation((MinVisibleBounds.y == 0) ? 0f : 1f);
                }
            }
        }
        #endregion

        #region Property Getters
        /// <summary>
        /// Occupied-tile span computed by CalculateBoardBounds, which can be smaller than GridSize.
        /// </summary>
        public int ActualWidth
        {
            get
            {
                return _actualWidth;
            }
        }

        public int ActualHeight
        {
            get
            {
                return _actualHeight;
            }
        }

        /// <summary>
        /// Inclusive grid bounds of the occupied tiles, set by CalculateBoardBounds.
        /// </summary>
        public int MaxX { get; protected set; }
        public int MaxY { get; protected set; }
        public int MinX { get; protected set; }
        public int MinY { get; protected set; }

        #endregion

        /// <summary>
        /// When false, Update skips the hint deadline check entirely.
        /// </summary>
        public bool ShouldShowHint
        {
            get;
            set;
        }

        /// <summary>
        /// Update the board view
        /// </summary>
        public virtual void Update()
        {
            // Views flagged for destruction are collected first and removed afterwards, because
            // RemoveGem changes _gemViews during the enumeration. A gem view's update can finish an
            // animation whose callback spawns new gem views, so the loop runs over a copy.
            _gemsToRemove.Clear();
            foreach (GemView gemView in _gemViews.ToList())
            {
                gemView.Update();

                if (gemView.ReadyToDestroy)
                {
                    _gemsToRemove.Add(gemView);
                }
            }
            // Tweens still aimed at the view are killed before RemoveGem drops it, so none of them
            // keeps animating a removed view.
            foreach (GemView gemView in _gemsToRemove)
            {
                Go.killAllTweensWithTarget(gemView);

                RemoveGem(gemView.GemInfo.GemRef);
            }
            // Every existing tile view is ticked each frame. Cells without a view are null and
            // skipped.
            foreach (int i in Enumerable.Range(0, _tileViews.GetLength(0)))
            {
                foreach (int j in Enumerable.Range(0, _tileViews.GetLength(1)))
                {
                    if (_tileViews[i, j] != null)
                    {
                        _tileViews[i, j].Update();
                    }
                }
            }

            // Idle wave state machine. At rest, 10 seconds of inactivity start the diagonal wave.
            // While running, the same counter acts as a stage timer.
            _timeSinceAction += Time.deltaTime;
            if (!_idleTransitionOcurring)
            {
                if (_timeSinceAction >= TIME_OF_INACTIVITY_TO_SHOW_IDLE)
                {
                    StartIdleAnimations(IdleTransitionType.TOPLEFT_TO_BOTTOMRIGHT);
                }
            }
            else
            {
                // Each 0.05-second stage resets the timer and advances one step. Example: an 8x8
                // diagonal wave has 15 stages, so stages 1 to 14 follow stage 0 at 0.05-second
                // steps and the wave stops when the index reaches 15.
                if (_timeSinceAction >= _timeBetweenTransitionStages)
                {
                    _timeSinceAction = 0f;
                    _idleTransitionIndex++;
                    if (_idleTransitionIndex < _idleTransitionMaxCount)
                    {
                        HandleIdleAnimationIndex(_idleTransitionIndex);
                    }
                    else
                    {
                        // The timer was just reset to 0, so the next idle wave waits another full
                        // 10 seconds of inactivity.
                        _idleTransitionOcurring = false;
                    }
                }
            }

            // A negative deadline means a hint is already playing or none is pending. Otherwise
            // ShowHint fires once Time.time passes the deadline.
            if (ShouldShowHint)
            {
                if (_timeToShowHint < 0)
                {
                    return;
                }

                if (Time.time > _timeToShowHint)
                {
                    ShowHint();
                }
            }
        }

        /// <summary>
        /// Clears boss mode only. Subclasses add their own retry reset.
        /// </summary>
        public virtual void ResetForRetry()
        {
            _bossMode = false;
        }

        

        /// <summary>
        /// Stage k of the diagonal wave lights the cells where x + y == k, so the row is k - x.
        /// Columns past the diagonal give -1, a row outside the grid, so no gem there is lit.
        /// Example: k = 3, x = 1 gives y = 2, and k = 3, x = 5 gives -1. Other wave types return 0
        /// and do not use this method.
        /// </summary>
        private int GetYForX(int x, int index, IdleTransitionType idleTransitionType)
        {
            switch (idleTransitionType)
            {
                case IdleTransitionType.TOPLEFT_TO_BOTTOMRIGHT:
                    int y = (index - x);
                    if (y < 0)
                    {
                        y = -1;
                    }
                    return y;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Converts a gem's pixel position into grid cell indices by dividing its offset from tile
        /// [0, 0] by the tile size. The y difference is taken top minus gem because pixel y falls
        /// as rows increase. The int cast truncates toward zero.
        /// </summary>
        private Vector2Int GetGemViewGridPosition(GemView gemView)
        {
            TileView topLeftTileView = _tileViews[0, 0];

            int x = (int)((gemView.position.x - topLeftTileView.GetPosition().x) / Defines.TileWidth);
            int y = (int)((topLeftTileView.GetPosition().y - gemView.position.y) / Defines.TileHeight);

            return new Vector2Int(x, y);
        }

		/// <summary>
		/// Linear scan over every gem view. Returns the first whose computed cell equals
		/// tilePosition, or null.
		/// </summary>
		public GemView GetGemViewAtGridPosition(Vector2Int tilePosition)
		{
            IEnumerable<GemView> views = _gemViews.Where(gemView => GetGemViewGridPosition(gemView) == tilePosition);

			if (views.Count() > 0)
			{
				return views.First();
			}

			return null;
		}

        /// <summary>
        /// Lights the gems of one wave stage. Callers always pass _idleTransitionIndex, which the
        /// diagonal and ripple cases read directly, so the argument and the field agree.
        /// </summary>
        protected void HandleIdleAnimationIndex(int index)
        {
            TileView leftMostTile = _tileViews[0, 0];

            switch (_idleTransitionType)
            {
                case IdleTransitionType.LEFT_TO_RIGHT:
                    // Stage index is taken as a column: gems whose computed column equals index
                    // shine.
                    IEnumerable<GemView> list = _gemViews.Where(gemView => (int)((gemView.position.x - leftMostTile.GetPosition().x) / Defines.TileWidth) == index);
                    foreach (GemView gemView in list)
                    {
                        gemView.Shine();
                    }
                    break;
                case IdleTransitionType.TOPLEFT_TO_BOTTOMRIGHT:
                    foreach (GemView gemView in _gemViews)
                    {
                        int x = (int)((gemView.position.x - leftMostTile.GetPosition().x) / Defines.TileWidth);
                        // A gem shines when its computed row equals the diagonal's row for its
                        // column.
                        int gemTileYIndexForEquation = GetYForX(x, _idleTransitionIndex, _idleTransitionType);
                        // Like x, this y is divided by the tile height, so it is in rows.
                        int yIndex = (int)((leftMostTile.GetPosition().y - gemView.position.y) / Defines.TileHeight);

                        if(gemTileYIndexForEquation == yIndex)
                        {
                            gemView.Shine();
                        }
                    }
                    break;
                case IdleTransitionType.RIPPLE_FROM_GEM:
                    List<GemView> gems = GetRippleGemsForIndex(_idleTransitionIndex);
                    foreach(GemView gemView in gems)
                    {
                        gemView.Shine();
                    }
                    break;                
            }
        }

        /// <summary>
        /// Ring index i picks two vertical strips at distance i + 1 left and right of
        /// _idleRippleStart, each 3 + 2i cells tall and centred on the start row. Example: start
        /// (4, 4) and i = 0 give columns 3 and 5 over rows 3 to 5. With i = 1 the columns are 2 and
        /// 6 over rows 2 to 6. Gems are matched by their computed cell, and cells off the grid
        /// simply match nothing.
        /// </summary>
        private List<GemView> GetRippleGemsForIndex(int index)
        {
            List<GemView> output = new List<GemView>();

            int units = (3 + 2 * index);
            int offset = index + 1;

            List<Vector2Int> desiredTiles = new List<Vector2Int>();
            for(int i = 0; i < units; i++)
            {
                Vector2Int pos = new Vector2Int(_idleRippleStart.x - offset, _idleRippleStart.y - (units / 2) + i);
                desiredTiles.Add(pos);

                pos = new Vector2Int(_idleRippleStart.x + offset, _idleRippleStart.y - (units / 2) + i);
                desiredTiles.Add(pos);
            }

            TileView leftMostTile = _tileViews[0, 0];
            foreach (GemView gemView in _gemViews)
            {
                int x = (int)((gemView.position.x - leftMostTile.GetPosition().x) / Defines.TileWidth);
                int y = (int)((leftMostTile.GetPosition().y - gemView.position.y) / Defines.TileHeight);

                Vector2Int pos = new Vector2Int(x, y);
                if (desiredTiles.Contains(pos))
                {
                    output.Add(gemView);
                }
            }

            return output;
        }

        /// <summary>
        /// Interrupts any running wave and restarts from stage 0 as a ripple centred on this gem's
        /// cell.
        /// </summary>
        public void RippleFromGem(GemView gemView)
        {
            _idleRippleStart = GetGemViewGridPosition(gemView);
            StartIdleAnimations(IdleTransitionType.RIPPLE_FROM_GEM);
        }

        /// <summary>
        /// Stage counts by wave type: one per column; width + height - 1 diagonals, so 15 on an 8x8
        /// grid covering x + y from 0 to 14; or the larger dimension for ripples. Stage 0 plays at
        /// once and Update plays the rest.
        /// </summary>
        protected void StartIdleAnimations(IdleTransitionType idleType = IdleTransitionType.TOPLEFT_TO_BOTTOMRIGHT)
        {
            _idleTransitionIndex = 0;
            _idleTransitionType = idleType;

            switch (_idleTransitionType)
            {
                case IdleTransitionType.LEFT_TO_RIGHT:
                    _idleTransitionMaxCount = _gridSize.width;
                    break;
                case IdleTransitionType.TOPLEFT_TO_BOTTOMRIGHT:
                    _idleTransitionMaxCount = _gridSize.width + _gridSize.height - 1;
                    break;
                case IdleTransitionType.RIPPLE_FROM_GEM:
                    _idleTransitionMaxCount = Math.Max(_gridSize.width, _gridSize.height);
                    break;
            }
            // Fixed gap in seconds between stages, read by Update.
            _timeBetweenTransitionStages = 0.05f;
            _idleTransitionOcurring = true;
            HandleIdleAnimationIndex(_idleTransitionIndex);
        }

        /// <summary>
        /// This is a callback when the board view frame started
        /// </summary>
        public virtual void BoardViewFrameStarted()
        {
            // Clears last frame's buffers. A hammer-boost nuke holder survives this because its
            // delayed callback captures the holder itself.
            _specialGemEvents.Clear();
            _glumpEventHolders.Clear();
        }

        /// <summary>
        /// This is called every time the board visually began in the frame
        /// </summary>
        public virtual void BoardViewFrameVisuallyBegan()
        {
            // Only holders marked AutomaticallyProcess are handed on here. The hammer-boost nuke
            // holder is processed later by its own delayed callback.
            foreach(SpecialGemEventHolder holder in _specialGemEvents.Where(e => e.AutomaticallyProcess))
            {
                ProcessSpecialGemEventHolder(holder);
            }
            _specialGemEvents.Clear();

            // Each buffered glump holder is handed to the subclass hook, with its move attached if
            // ProcessGemMovedEvent matched one this frame.
            foreach(GlumpGemEventHolder glumpEventHolder in _glumpEventHolders)
            {
                ProcessGlumpEventHolder(glumpEventHolder);
            }
            _glumpEventHolders.Clear();
        }

        #region IBoardEventListener implementation
        /// <summary>
        /// Every board event restarts the hint countdown and cancels any hint on screen. Turn, swap
        /// and match events restart the speed ramp, and only swaps and matches count as player
        /// activity for the idle timer. The is-chain picks the first matching type, so its order
        /// matters if one event class derives from another. Unrecognised events complete at once so
        /// the sender is not left waiting.
        /// </summary>
        public virtual void OnBoardChangedEvent(BoardChangedEvent boardChangedEvent, Action completeCallback)
        {
            ResetHint();

            if (boardChangedEvent is TurnCompleteEvent || boardChangedEvent is GemSwapEvent || boardChangedEvent is GemsMatchedEvent)
            {
                ResetAcceleration();
            }

            if (boardChangedEvent is GemSwapEvent || boardChangedEvent is GemsMatchedEvent)
            {
                _idleTransitionOcurring = false;
                _timeSinceAction = 0;
            }

            if (boardChangedEvent is ShieldDeflectEvent)
            {
                ProcessShieldDeflectEvent((ShieldDeflectEvent)boardChangedEvent, completeCallback);
            }
            else if (boardChangedEvent is GemRemovedEvent)
            {
                GemRemovedEvent removedEvent = (GemRemovedEvent)boardChangedEvent;
                // In boss mode, gem removal, gem move, tile change and gem replace events first
                // play the boss pop-in shooting at the affected position. The normal handler runs
                // only from that animation's completion delegate.
                if (_bossMode)
                {
                    BigBadBillBossPopIn.AppearAndShootAtWithoutShieldDeflect(removedEvent.GemPosition, delegate
                    {
                        ProcessGemRemovedEvent(removedEvent, completeCallback);
                    });
                }
                else
                {
                    ProcessGemRemovedEvent(removedEvent, completeCallback);
                }
            }
            else if (boardChangedEvent is GemsMatchedEvent)
            {
                ProcessGemsMatchedEvent((GemsMatchedEvent)boardChangedEvent, completeCallback);
            }
            else if (boardChangedEvent is GemMovedEvent)
            {
                GemMovedEvent movedEvent = (GemMovedEvent)boardChangedEvent;
                if (_bossMode)
                {
                    BigBadBillBossPopIn.AppearAndShootAtWithoutShieldDeflect(movedEvent.SourcePosition, delegate
                    {
                        ProcessGemMovedEvent(movedEvent, completeCallback);
                    });
                }
                else
                {
                    ProcessGemMovedEvent(movedEvent, completeCallback);
                }
            }
            else if (boardChangedEvent is GemWentThroughPortalEvent)
            {
                ProcessGemWentThroughPortalEvent((GemWentThroughPortalEvent)boardChangedEvent, completeCallback);
            }
            else if (boardChangedEvent is GemJumpedToConveyorBeltStartEvent)
            {
                ProcessGemJumpedToConveyorBeltStartEvent((GemJumpedToConveyorBeltStartEvent)boardChangedEvent, completeCallback);
            }
            else if (boardChangedEvent is GemSpawnedEvent)
            {
                ProcessGemSpawnedEvent((GemSpawnedEvent)boardChangedEvent, completeCallback);
            }
            else if (boardChangedEvent is BoardReshuffledEvent)
            {
                ProcessBoardReshuffledEvent((BoardReshuffledEvent)boardChangedEvent, completeCallback);
            }
            else if (boardChangedEvent is BoardReshuffleFailedEvent)
            {
                ProcessBoardReshuffledFailedEvent((BoardReshuffleFailedEvent)boardChangedEvent, completeCallback);
            }
            else if (boardChangedEvent is ClearBoardEvent)
            {
                ProcessClearBoardEvent((ClearBoardEvent)boardChangedEvent, completeCallback);
            }
            else if (boardChangedEvent is TileTypeChangedEvent)
            {
                TileTypeChangedEvent changedEvent = (TileTypeChangedEvent)boardChangedEvent;
                if (_bossMode)
                {
                    BigBadBillBossPopIn.AppearAndShootAtWithoutShieldDeflect(changedEvent.TileInfo.Position, delegate
                    {
                        ProcessTileTypeChangedEvent(changedEvent, completeCallback);
                    });
                }
                else
                {
                    ProcessTileTypeChangedEvent(changedEvent, completeCallback);
                }
            }
            else if (boardChangedEvent is BombCounterChangedEvent)
            {
                ProcessBombCounterChangedEvent((BombCounterChangedEvent)boardChangedEvent, completeCallback);
            }
            else if (boardChangedEvent is GemReplacedEvent)
            {
                GemReplacedEvent replacedEvent = (GemReplacedEvent)boardChangedEvent;
                if (_bossMode)
                {
                    BigBadBillBossPopIn.AppearAndShootAtWithoutShieldDeflect(replacedEvent.Position, delegate
                    {
                        ProcessGemReplacedEvent(replacedEvent, completeCallback);
                    });
                }
                else
                {
                    ProcessGemReplacedEvent(replacedEvent, completeCallback);
                }
            }
            else if (boardChangedEvent is GemSwapEvent)
            {
                ProcessGemSwapEvent((GemSwapEvent)boardChangedEvent, completeCallback);
            }
            else if (boardChangedEvent is GemDamagedEvent)
            {
                ProcessGemDamagedEvent((GemDamagedEvent)boardChangedEvent, completeCallback);
            }
            else if (boardChangedEvent is TilesCreatedEvent)
            {
                ProcessTilesCreatedEvent((TilesCreatedEvent)boardChangedEvent, completeCallback);
            }
            else if (boardChangedEvent is NewPossibleMatchesEvent)
            {
                ProcessNewPossibleMatchesEvent((NewPossibleMatchesEvent)boardChangedEvent, completeCallback);
            }
            else if (boardChangedEvent is VisibleBoundsChangedEvent)
            {
                ProcessVisibleBoundsChangedEvent((VisibleBoundsChangedEvent)boardChangedEvent, completeCallback);
            }
            else if (boardChangedEvent is TurnCompleteEvent)
            {
                ProcessTurnCompleteEvent((TurnCompleteEvent)boardChangedEvent, completeCallback);
            }
            else if (boardChangedEvent is SpecialGemActivatedEvent)
            {
                ProcessSpecialGemActivatedEvent((SpecialGemActivatedEvent)boardChangedEvent, completeCallback);
            }
            else if (boardChangedEvent is GemWillSwapEvent)
            {
                ProcessGemWillSwapEvent((GemWillSwapEvent)boardChangedEvent, completeCallback);
            }
            else if (boardChangedEvent is GlumpSpawnerChangedEvent)
            {
                ProcessGlumpSpawnerChangedEvent((GlumpSpawnerChangedEvent)boardChangedEvent, completeCallback);
            }
            else if (boardChangedEvent is LockTileEvent)
            {
                ProcessLockTileChangedEvent((LockTileEvent)boardChangedEvent, completeCallback);
            }
            else if (boardChangedEvent is LockedTileUpdateEvent)
            {
                ProcessLockedTileUpdateEvent((LockedTileUpdateEvent)boardChangedEvent, completeCallback);
            }
            else if (boardChangedEvent is ApplyShieldBoostEvent)
            {
                ProcessShieldAppliedEvent((ApplyShieldBoostEvent)boardChangedEvent, completeCallback);
            }
            else if (boardChangedEvent is RemoveShieldBoostEvent)
            {
                ProcessShieldRemovedEvent((RemoveShieldBoostEvent)boardChangedEvent, completeCallback);
            }
            else
            {
                // Do nothing, return now
                completeCallback();
            }
        }

        /// <summary>
        /// In boss mode the pop-in plays its deflect version at the gem, receives the new lives
        /// count, and is given completeCallback to call when it finishes.
        /// </summary>
        protected virtual void ProcessShieldDeflectEvent(ShieldDeflectEvent shieldDeflectEvent, Action completeCallback)
        {
            if (_bossMode)
            {
                BigBadBillBossPopIn.AppearAndShootAtWithShieldDeflect(shieldDeflectEvent.GemPosition, completeCallback, shieldDeflectEvent.NewLives);
            }
        }

        /// <summary>
        /// Empty hooks for shield boost visuals, left to subclasses together with their completion
        /// callbacks.
        /// </summary>
        protected virtual void ProcessShieldAppliedEvent(ApplyShieldBoostEvent boardChangedEvent, Action completeCallback)
        {

        }

        protected virtual void ProcessShieldRemovedEvent(RemoveShieldBoostEvent boardChangedEvent, Action completeCallback)
        {

        }

        /// <summary>
        /// Pairs the destructive-move removal of a HOME_TARGET gem with the move of the gem that
        /// caused it, so a subclass can animate both as one. It is created with the removal, and
        /// ProcessGemMovedEvent fills in the move and its callback once they match.
        /// </summary>
        public class GlumpGemEventHolder
        {
            public GlumpGemEventHolder(GemRemovedEvent removedEvent, Action removedAction)
            {
                RemovedEvent = removedEvent;
                RemovedCompleteAction = removedAction;
            }

            public GemRemovedEvent RemovedEvent { get; set; }
            public Action RemovedCompleteAction { get; set; }
            public GemMovedEvent MovedEvent { get; set; }
            public Action MovedCallbackAction { get; set; }

            /// <summary>
            /// True only when a move has been attached and this view shows the moving gem. It is
            /// false for a null view or before any move is matched.
            /// </summary>
            public bool IsGemForAnim(GemView gemView)
            {
                if (gemView == null)
                {
                    return false;
                }
                if (MovedEvent == null)
                {
                    return false;
                }

                return MovedEvent.Gem == gemView.GemInfo.GemRef;
            }

            /// <summary>
            /// A move belongs to this removal when the moving gem is the one recorded as causing
            /// the removal and it lands on the removed gem's position. Example: a glump recorded as
            /// the cause moves into cell (2, 4), where the home target was removed, and the pair
            /// matches.
            /// </summary>
            public bool IsMovedEventForGlump(GemMovedEvent movedEvent)
            {
                if (RemovedEvent == null)
                {
                    return false;
                }
                if (RemovedEvent.GemThatCausedRemoval == null)
                {
                    return false;
                }
                if (RemovedEvent.GemPosition != movedEvent.DestinationPosition)
                {
                    return false;
                }

                return RemovedEvent.GemThatCausedRemoval.GemRef == movedEvent.Gem;
            }
        }

        /// <summary>
        /// Groups a nuke or super nuke removal with the removals its activation triggers. Children
        /// are recognised through GemsActivatedFromThisRemoval, so a subclass can play them
        /// together and call each child's own callback.
        /// </summary>
        public class SpecialGemEventHolder
        {
            public SpecialGemEventHolder(BoardView boardView, GemRemovedEvent gemRemovedEvent, Action completeAction)
            {
                AutomaticallyProcess = true;
                MainRemovedEvent = gemRemovedEvent;
                CompleteAction = completeAction;
                ChildRemovedEvents = new List<GemRemovedEvent>();
                ChildFinishedCallbacks = new Dictionary<GemRemovedEvent, Action>();

                // The removed gem must still have a view when the holder is built, because its
                // local position is read at once and kept as InitialGemPosition.
                GemView gemView = boardView.GetGemViewForGem(MainRemovedEvent.RemovedGemInfo.GemRef);
                InitialGemPosition = gemView._GameObject.transform.localPosition;
            }

            public GemRemovedEvent MainRemovedEvent { get; set; }
            public List<GemRemovedEvent> ChildRemovedEvents { get; set; }
            public Dictionary<GemRemovedEvent, Action> ChildFinishedCallbacks { get; set; }
            public Action CompleteAction { get; set; }
            public bool AutomaticallyProcess { get; set; }
            public Vector3 InitialGemPosition { get; private set; }

            /// <summary>
            /// A removal is a child only if its cause is SpecialGemAction and its removed gem info
            /// appears in the main event's activated list. A missing or empty list means no
            /// children.
            /// </summary>
            public bool IsGemRemovedEventAChild(GemRemovedEvent gemRemovedEvent)
            {
                if (MainRemovedEvent == null || MainRemovedEvent.GemsActivatedFromThisRemoval == null || MainRemovedEvent.GemsActivatedFromThisRemoval.Count == 0)
                {
                    return false;
                }
                if (gemRemovedEvent.Cause != GemRemovedEvent.CauseOfRemoval.SpecialGemAction)
                {
                    return false;
                }

                foreach (GemInfo info in MainRemovedEvent.GemsActivatedFromThisRemoval)
                {
                    if (info == gemRemovedEvent.RemovedGemInfo)
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Each event can be added only once, because Dictionary.Add throws ArgumentException
            /// on a repeated key.
            /// </summary>
            public void AddChildRemovedEvent(GemRemovedEvent gemRemovedEvent, Action completeAction)
            {
                ChildRemovedEvents.Add(gemRemovedEvent);
                ChildFinishedCallbacks.Add(gemRemovedEvent, completeAction);
            }
        }
        #endregion

        public IList<PossibleMatchInfo> PossibleMatches
		{
			get
			{
				return _possibleMatches;
			}
		}

		/// <summary>
		/// Speed rises linearly with time since ResetAcceleration and is capped after
		/// MAX_ACCELERATION_TIME. Example: 0.5 s after a reset gives 0.5 × 30 = 15, and any time
		/// from 1 s on gives 30.
		/// </summary>
		public virtual float GetCurrentMovementSpeed()
		{
			float speedMultiplier = Mathf.Clamp(Time.time - _accelerationStartTime, 0, MAX_ACCELERATION_TIME);
			return speedMultiplier * ACCELERATION;
		}

		/// <summary>
		/// Full grid size in pixels, counting the margin after each tile.
		/// </summary>
		public float Width
		{
			get
			{
                return _gridSize.width * TileVisibleWidth;
			}
		}

		public float Height
		{
			get
			{
                return _gridSize.height * TileVisibleHeight;
			}
		}

		public Rect VisibleBounds
		{
			get
			{
				return new Rect(MinVisibleBounds.x, MinVisibleBounds.y, VisibleWidth, VisibleHeight);
			}
		}

		/// <summary>
		/// The viewport shows at most 8 columns. Example: a 5-wide grid gives 5 tile widths, and a
		/// 12-wide grid gives 8.
		/// </summary>
		public float VisibleWidth
		{
			get
			{
                return Math.Min(_gridSize.width, 8) * TileVisibleWidth;
			}
		}

		public float VisibleHeight
		{
			get
			{
                return Math.Min(_gridSize.height, 8) * TileVisibleHeight;
			}
		}

		/// <summary>
		/// Spacing from one tile to the next, tile width plus margin. Width, Height and the visible
		/// sizes are built from it.
		/// </summary>
		public float TileVisibleWidth
		{
			get
			{
				return Defines.TileWidth + _tileMargin;
			}
		}

		public float TileVisibleHeight
		{
			get
			{
				return Defines.TileHeight + _tileMargin;
			}
		}

		public Vector2Int MinVisibleBounds
		{
			get
			{
				return _minVisibleBounds;
			}
			// Clamps only the lower side: negative coordinates become 0. Example: (-1, 3) is
			// stored as (0, 3).
			protected set
			{
				_minVisibleBounds = value;
				if ( _minVisibleBounds.x < 0 )
				{
					_minVisibleBounds.x = 0;
				}
				if ( _minVisibleBounds.y < 0 )
				{
					_minVisibleBounds.y = 0;
				}
			}
		}

		public Vector2Int MaxVisibleBounds
		{
			get
			{
				return _maxVisibleBounds;
			}
			// Clamps only the upper side, to the last column and row. Example: with a 9x12 grid,
			// (10, 12) is stored as (8, 11).
			protected set
			{
				_maxVisibleBounds = value;
                if (_maxVisibleBounds.x > _gridSize.width - 1)
				{
                    _maxVisibleBounds.x = _gridSize.width - 1;
				}
                if (_maxVisibleBounds.y > _gridSize.height - 1)
				{
                    _maxVisibleBounds.y = _gridSize.height - 1;
				}
			}
		}

        public CommonTypes.Size2DInt GridSize
        {
            get
            {
                return _gridSize;
            }
        }

        /// <summary>
        /// Overriden by the BoardViews that will use the moshling reward to do something
        /// </summary>
        public virtual Moshling GetMoshlingReward()
        {
            return _moshlingReward;
        }
        #endregion

        #region Visual Getters
        public List<GemView> GemViews
        {
            get
            {
                return _gemViews;
            }
        }

        /// <summary>
        /// Does nothing when the home position is off the grid or has no tile view.
        /// </summary>
        public void OpenHomeDoor()
        {
            TileView view = GetTileViewForPosition(_homeBoardPosition);
            if(view != null)
            {
                view.Open();
            }
        }

        public abstract void SetSelectedTile(CommonTypes.Vector2Int position);

		public abstract void DeselectTile();
        #endregion


		#region Controls
		/// <summary>
		/// Inclusive on all four edges, using the clamped stored bounds.
		/// </summary>
		public bool IsWithinVisibleBounds( CommonTypes.Vector2Int position )
		{
			return position.y >= _minVisibleBounds.y && position.y <= _maxVisibleBounds.y && position.x >= _minVisibleBounds.x && position.x <= _maxVisibleBounds.x;
		}
		#endregion


		/// <summary>
		/// Rebuilds the visible sets from the inclusive bounds, skipping null cells and tiles whose
		/// view type is NO_TILE. Each non-null ref in range needs a mapped view, because that
		/// view's TileType is read without a null check.
		/// </summary>
		protected virtual void UpdateVisibleTiles()
		{
			_visibleTiles.Clear();
			_visibleTilesDictionary.Clear();
			for( var y = MinVisibleBounds.y; y <= MaxVisibleBounds.y; ++y )
			{
				for( var x = MinVisibleBounds.x; x <= MaxVisibleBounds.x; ++x )
				{
					if( _tileRef[x, y] != null && GetTileViewForTile( _tileRef[x, y] ).TileType != TileType.NO_TILE )
					{
						_visibleTiles.Add( _tileRef[x, y] );
					}
				}
			}
			foreach( var visibleTileRef in _visibleTiles )
			{
				_visibleTilesDictionary.Add( visibleTileRef, 0 );
			}
		}

		/// <summary>
		/// Pushes the hint deadline 6 seconds ahead and stops the current hint. Each valid tween is
		/// first sent back to its start, so the gems return to their normal scale and colour before
		/// the tween is destroyed.
		/// </summary>
		protected virtual void ResetHint()
		{
			_timeToShowHint = Time.time + TIME_BEFORE_HINT_SHOWN;
			foreach( var tween in _activeHintTweens )
			{
				if( tween.isValid() )
				{
					tween.goTo( 0.0f );
				}
				tween.destroy();
            }
            _activeHintTweens.Clear();
        }

		/// <summary>
		/// The sound depends on the number of matched gems and the chain index. No animation is
		/// waited on, so the event completes at once.
		/// </summary>
		protected virtual void ProcessGemsMatchedEvent(GemsMatchedEvent gemsMatchedEvent, Action completeCallback)
        {
            // Play the sound for the match size
            SoundManager.SoundType soundType = SingletonBehaviour<SoundManager>.Instance.GetSoundTypeForMatch(gemsMatchedEvent.Gems.Count, gemsMatchedEvent.ChainIndex);
            SingletonBehaviour<SoundManager>.Instance.PlaySound(soundType);

            completeCallback();
        }

		/// <summary>
		/// Stores the list for ShowHint to use later and completes at once.
		/// </summary>
		protected virtual void ProcessNewPossibleMatchesEvent(NewPossibleMatchesEvent newPossibleMatchesEvent, Action completeCallback)
		{
			_possibleMatches = newPossibleMatchesEvent.PossibleMatches;
            completeCallback();
        }

        #region IGameEventListener implementation
        /// <summary>
        /// Unlike board events, game events always complete synchronously: processedAction is
        /// called at the end whatever the type. Boss mode is switched on and off here.
        /// </summary>
        public virtual void OnGameChangedEvent(GameChangedEvent gameChangedEvent, Action processedAction)
        {
            if (gameChangedEvent is ScoreChangedEvent)
            {
                ProcessScoreChangedEvent((ScoreChangedEvent)gameChangedEvent);
            }
            else if (gameChangedEvent is ActivePlayerChangedEvent)
            {
                ProcessActivePlayerChangedEvent((ActivePlayerChangedEvent)gameChangedEvent);
            }
            else if (gameChangedEvent is BossModeMachanicsBeginning)
            {
                _bossMode = true;
            }
            else if (gameChangedEvent is BossModeMechanicEnding)
            {
                _bossMode = false;
            }

            processedAction();
        }
        #endregion

        /// <summary>
        /// Clears hint tweens through ResetHint, destroys spawn tweens and drops buffered special
        /// gem events.
        /// </summary>
        public virtual void Dispose()
        {
            ResetHint();
            foreach (GoTween tween in _activeTweens)
            {
                tween.destroy();
            }

            _specialGemEvents.Clear ();
        }

        /// <summary>
        /// Hook for subclasses. The treasure branch of ProcessGemReplacedEvent finishes its event
        /// only through the callback it passes here.
        /// </summary>
        protected virtual void ShowCurrencyAward(int amount, Action completeCallback, GemView gemView)
        {

        }

        /// <summary>
        /// The visual path builds a new view for the replacement and animates it taking over from
        /// the old view. The quiet path keeps the same view, swaps its gem info and moves the
        /// mapping key from the old ref to the new one.
        /// </summary>
        protected virtual void ProcessGemReplacedEvent(GemReplacedEvent gemReplacedEvent, Action completeCallback)
        {
            if (gemReplacedEvent.ShowReplacementVisually)
            {
                PlaySoundForGemForm(gemReplacedEvent.ReplacementGemInfo.Type);

                GemView newGemView = CreateGemViewForGem(gemReplacedEvent.ReplacementGemInfo, gemReplacedEvent.Position, false);
                GemView oldGemView = GetGemViewForGem(gemReplacedEvent.RemovedGem);

                Action completeDelegate = delegate
                {
                    completeCallback();
                };

                // Read for the current level, so the treasure reward below is shown only while the
                // level has not yet been completed.
                bool alreadyWonLevel = SingletonBehaviour<PlayerData>.Instance.LevelCompleted(Match3Controller.Instance.LevelDescription.UniqueLevelName);
                // A LARGE_SUPER_MERGE turning into LARGEST_SUPER_MERGE on an uncompleted level
                // adds the treasure win animation and the jelly bean award before completion. The
                // old gem's view must exist here.
                if(gemReplacedEvent.ReplacementGemInfo.Type == GemType.LARGEST_SUPER_MERGE && oldGemView.GemInfo.Type == GemType.LARGE_SUPER_MERGE && !alreadyWonLevel)
                {
                    completeDelegate = delegate 
                    {
                        newGemView.ShowTreasureWin();
                        int jellyBeans = Match3Controller.Instance.LevelDescription.JellyBeanPrize;
                        ShowCurrencyAward(jellyBeans, delegate
                        {
                            completeCallback();
                        }, newGemView);
                    };
                }

                newGemView.ReplaceGem(gemReplacedEvent, oldGemView, delegate
                {
                    ReplaceGemComplete(gemReplacedEvent, completeDelegate);
                });

                // Reported at once with removed set to false, without waiting for the replace
                // animation.
                ProcessGemChangedEvent(gemReplacedEvent.ReplacementGemInfo, false);
            }
            else
            {
                GemView gemView = GetGemViewForGem(gemReplacedEvent.RemovedGem);
                // The old key is removed before the new one is added. Add would throw if the key
                // were already present, for example when both refs are equal.
                _modelToViewGemMapping.Remove(gemReplacedEvent.RemovedGem);
                gemView.ChangeGemInfo(gemReplacedEvent.ReplacementGemInfo);
                _modelToViewGemMapping.Add(gemReplacedEvent.ReplacementGem, gemView);

                completeCallback();
            }
        }

        /// <summary>
        /// Completion step of the visual replace path. It only forwards to the chosen completion
        /// delegate.
        /// </summary>
        private void ReplaceGemComplete(GemReplacedEvent gemReplacedEvent, Action completeCallback)
        {
            completeCallback();
        }

		/// <summary>
		/// Hammer damage is handed to the hammer hook, which owns completion. Any other damage
		/// refreshes the view from the new gem info and completes at once.
		/// </summary>
		protected virtual void ProcessGemDamagedEvent(GemDamagedEvent gemDamagedEvent, Action completeCallback)
		{
			GemView gemView = GetGemViewForGem( gemDamagedEvent.DamagedGemInfo.GemRef );

            // No view means there is nothing to show, so the event completes at once.
            if (gemView == null)
            {
                completeCallback();
                return;
            }

            if (gemDamagedEvent.Cause == GemRemovedEvent.CauseOfRemoval.HammerBoost)
            {
                ProcessHammerBoost(gemDamagedEvent, delegate
                {
                    completeCallback();
                });
            }
            else
            {
                gemView.RefreshVisual(gemDamagedEvent.DamagedGemInfo);
                completeCallback();
            }
		}

		/// <summary>
		/// The counter shown on the view is updated only if the gem has a view. The event completes
		/// either way.
		/// </summary>
		protected virtual void ProcessBombCounterChangedEvent(BombCounterChangedEvent bombCounterChangedEvent, Action completeCallback)
		{
			var gemView = GetGemViewForGem( bombCounterChangedEvent.Gem );
			if ( gemView != null )
			{
				gemView.SetCounter( bombCounterChangedEvent.CounterValue );
			}
            completeCallback();
        }

        /// <summary>
        /// No visuals. The event completes at once.
        /// </summary>
        protected virtual void ProcessBoardReshuffledFailedEvent(BoardReshuffleFailedEvent boardReshuffleFailedEvent, Action completeCallback)
        {
            completeCallback();
        }

        /// <summary>
        /// Progress counters for the current reshuffle. Each finished gem move increments
        /// _gemsShuffledCount toward _gemsToReshuffleCount.
        /// </summary>
        private int _gemsShuffledCount = 0;
        private int _gemsToReshuffleCount = 0;
        private Action _boardReshuffleCompleteAction;
		/// <summary>
		/// Views whose gem was replaced are relinked to the new gem info first, so that moves keyed
		/// by the new refs can find them. Every listed gem then animates to its new cell, and the
		/// stored callback fires when the last move finishes. With an empty GemMoveInfos no move
		/// starts, so nothing here calls the stored callback.
		/// </summary>
		protected virtual void ProcessBoardReshuffledEvent(BoardReshuffledEvent boardReshuffledEvent, Action completeCallback)
		{
            _gemsShuffledCount = 0;
            _gemsToReshuffleCount = boardReshuffledEvent.GemMoveInfos.Count;
            _boardReshuffleCompleteAction = completeCallback;

			foreach( var entry in boardReshuffledEvent.GemReplacedInfos )
			{
				var oldGemRef = entry.Key;
				var newGemInfo = entry.Value;

				var currentGemView = GetGemViewForGem( oldGemRef );

                _modelToViewGemMapping.Remove(oldGemRef);
                currentGemView.ChangeGemInfo(newGemInfo);
                _modelToViewGemMapping.Add(newGemInfo.GemRef, currentGemView);
            }
            foreach (var entry in boardReshuffledEvent.GemMoveInfos)
            {
                var movingGemRef = entry.Key;
                var movingGem = GetGemViewForGem(movingGemRef);
                var gemMoveInfo = boardReshuffledEvent.GemMoveInfos[movingGemRef];
                Vector2 destPos = GetPixelPositionForGridPosition(gemMoveInfo.NewPosition);
                movingGem.MoveToPosition(destPos, GemReshuffleMoveComplete, GoEaseType.CubicInOut, GemView.GemMoveType.OTHER, true);
            }
		}

		/// <summary>
		/// Example: with 3 moves, the first two completions only count and the third runs the
		/// stored reshuffle callback.
		/// </summary>
		private void GemReshuffleMoveComplete()
		{
            _gemsShuffledCount++;
            if (_gemsToReshuffleCount == _gemsShuffledCount)
            {
                _boardReshuffleCompleteAction();
            }
        }

        /// <summary>
        /// A glump whose move matches a pending glump holder is not animated here. The move and its
        /// callback are parked in the holder, and the subclass plays and completes them when the
        /// holder is flushed. Every other move animates from tile to tile, bracketed by
        /// GemStartedMoving and GemStoppedMoving.
        /// </summary>
        public virtual void ProcessGemMovedEvent(GemMovedEvent gemMovedEvent, Action completeCallback)
        {
            GemView gemView = GetGemViewForGem(gemMovedEvent.Gem);
            if (gemView == null)
            {
                completeCallback();
                return;
            }
            if(GemUtils.IsGlumpGem(gemView.GemInfo.Type))
            {
                bool shouldReturn = false;
                foreach (GlumpGemEventHolder glumpEventHolder in _glumpEventHolders)
                {
                    if(glumpEventHolder.IsMovedEventForGlump(gemMovedEvent))
                    {
                        shouldReturn = true;
                        glumpEventHolder.MovedEvent = gemMovedEvent;
                        glumpEventHolder.MovedCallbackAction = completeCallback;
                        break;
                    }
                }

                if(shouldReturn)
                {
                    return;
                }
            }

			// Both tiles need mapped views, since their positions are read without a null check.
			Vector2 fromPos = GetTileViewForTile( gemMovedEvent.SourceTile ).Position;
			Vector2 toPos = GetTileViewForTile( gemMovedEvent.DestinationTile ).Position;

			// Pixel y falls as rows go down, so a higher source y means the gem moves down the
			// board and uses the fall animation.
			bool gemFalling = fromPos.y > toPos.y;

			GemStartedMoving(gemMovedEvent);

			if ( gemFalling )
			{
				gemView.FallToPosition( toPos, delegate
				{
					GemStoppedMoving( gemMovedEvent.Gem );
					completeCallback();
				}, GoEaseType.Linear );
			}
			else
			{
				gemView.MoveToPosition( toPos, delegate
				{
					GemStoppedMoving( gemMovedEvent.Gem );
					completeCallback();
				}, GoEaseType.Linear );
			}

            if(GemUtils.IsGlumpGem(gemView.GemInfo.Type))
            {
                SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.GLUMP_MOVE);
            }
        }

        protected virtual void ProcessGlumpEventHolder(GlumpGemEventHolder glumpEventHolder)
        {

        }

        protected virtual void ProcessSpecialGemEventHolder(SpecialGemEventHolder specialGemEventHolder)
        {

        }

        /// <summary>
        /// Branches on the gem type first, then on the cause, so a nuke removed by a hammer takes
        /// the nuke path rather than the general hammer path. The view must exist, because it is
        /// read without a null check. Every branch falls through to ProcessGemChangedEvent at the
        /// end, which runs straight away rather than after the animations.
        /// </summary>
        protected virtual void ProcessGemRemovedEvent( GemRemovedEvent gemRemovedEvent, Action completeCallback )
        {
        	var gemView = GetGemViewForGem( gemRemovedEvent.RemovedGemInfo.GemRef );

			// Collectibles: droppable moshlings, dig victory gems, and home targets that reached
			// home.
			if (gemView.GemInfo.Type == GemType.DROPPABLE_MOSHLING || gemView.GemInfo.Type == GemType.DIG_VICTORY || (gemView.GemInfo.Type == GemType.HOME_TARGET && gemRemovedEvent.Cause == GemRemovedEvent.CauseOfRemoval.MoshlingGotHome))
			{
                //trigger the sound before the animation to have the sound and collection in sync
                if (gemView.GemInfo.Type == GemType.HOME_TARGET && gemRemovedEvent.Cause == GemRemovedEvent.CauseOfRemoval.MoshlingGotHome)
                {
                    SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.MOSHLING_HOME);
                }
                else
                {                
                    SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.ITEM_COLLECT);
                }
                // Dig and Home levels that are not gate levels play a HUD collection animation and
                // pass completeCallback along for its end. Gate levels and other modes only notify
                // the hero UI and complete at once.
                bool isGateLevel = Match3Controller.Instance.LevelDescription.IsGateLevel;
                if (Match3Controller.Instance.LevelDescription.LevelMode == LevelDescription.LevelModeType.Dig && !isGateLevel)
				{
					GameVisuals.Instance._GameHUD._TargetBox.ShowDigMoshlingCollectedAnimation(GetMoshlingReward(), gemRemovedEvent.GemPosition, delegate
					{
                       
						GameVisuals.Instance._GameHUD._HeroModeUI.MoshlingAnimated();
					}, completeCallback);
				}
                else if (Match3Controller.Instance.LevelDescription.LevelMode == LevelDescription.LevelModeType.Home && !isGateLevel)
                {
                    GameVisuals.Instance._GameHUD._TargetBox.ShowHomeMoshlingCollectedAnimation(GetMoshlingReward(), gemRemovedEvent.GemPosition, _homeBoardPosition, delegate
                    {
                        
                        GameVisuals.Instance._GameHUD._HeroModeUI.MoshlingAnimated();
                    }, completeCallback);
                }
                else
				{
					GameVisuals.Instance._GameHUD._HeroModeUI.MoshlingAnimated();
					completeCallback();
				}

				// Flagged straight away, so the next Update removes the view while the HUD
				// animation runs on its own.
				gemView.ReadyToDestroy = true;
			}
			else if (gemView.GemInfo.Type == GemType.NUKE)
			{
				// A nuke used up to form a super gem or by a destructive move disappears quietly
				// and completes at once.
				if (gemRemovedEvent.Cause == GemRemovedEvent.CauseOfRemoval.RemovedToBecomeSuperGem || gemRemovedEvent.Cause == GemRemovedEvent.CauseOfRemoval.DestructiveMove)
				{
					gemView.ReadyToDestroy = true;
					completeCallback();
				}
				else if (gemRemovedEvent.Cause == GemRemovedEvent.CauseOfRemoval.HammerBoost)
				{
					// A hammer on a nuke builds a holder that is kept out of the automatic flush
					// and processed after a 0.7-second delay. completeCallback lives in that
					// holder, not in the hammer animation, whose delegate is empty. The cast
					// requires this instance to be an AnimatedBoardView.
					SpecialGemEventHolder holder = new SpecialGemEventHolder(this, gemRemovedEvent, completeCallback);
					_specialGemEvents.Add(holder);
					holder.AutomaticallyProcess = false;
					((AnimatedBoardView)this).CallCallbackAfterDelay(0.7f, delegate 
					{
						ProcessSpecialGemEventHolder(holder);
					});

					ProcessHammerBoost(gemRemovedEvent, delegate
					{

					});
				}
				else
				{
					// Any other nuke removal waits in a holder until BoardViewFrameVisuallyBegan,
					// so child removals arriving in the same frame can attach to it.
					_specialGemEvents.Add(new SpecialGemEventHolder(this, gemRemovedEvent, completeCallback));
				}
			}
            else if(gemView.GemInfo.Type == GemType.SUPER_NUKE)
            {
                _specialGemEvents.Add(new SpecialGemEventHolder(this, gemRemovedEvent, completeCallback));
            }
            else if (gemRemovedEvent.Cause == GemRemovedEvent.CauseOfRemoval.HammerBoost)
            {
                ProcessHammerBoost(gemRemovedEvent, completeCallback);
            }
            else if (gemRemovedEvent.Cause == GemRemovedEvent.CauseOfRemoval.HeroMode1 || 
                     gemRemovedEvent.Cause == GemRemovedEvent.CauseOfRemoval.HeroMode2 ||
                     gemRemovedEvent.Cause == GemRemovedEvent.CauseOfRemoval.HeroMode3)
            {
                ProcessHeroModeGemRemoval(gemRemovedEvent, completeCallback);
            }
            else if (gemRemovedEvent.Cause == GemRemovedEvent.CauseOfRemoval.SpecialGemAction)
            {
                // A removal caused by a special gem attaches to every holder that claims it as a
                // child, each getting the same callback. If no holder claims it, the gem explodes
                // on its own.
                bool eventCreated = false;
                foreach(SpecialGemEventHolder holder in _specialGemEvents)
                {
                    if(holder.IsGemRemovedEventAChild(gemRemovedEvent))
                    {
                        eventCreated = true;
                        holder.AddChildRemovedEvent(gemRemovedEvent, completeCallback);
                    }
                }

                if (eventCreated == false)
                {
                    gemView.Explode(completeCallback);
                }
            }
            else if (gemRemovedEvent.Cause == GemRemovedEvent.CauseOfRemoval.DestructiveMove)
            {
                // A home target removed by a destructive move waits in a glump holder for the move
                // that caused it.
                if(gemView.GemInfo.Type == GemType.HOME_TARGET)
                {
                    _glumpEventHolders.Add(new GlumpGemEventHolder(gemRemovedEvent, completeCallback));
                }
                else
                {
                    gemView.ReadyToDestroy = true;
                    completeCallback();
                }
            }
            else if (gemRemovedEvent.Cause == GemRemovedEvent.CauseOfRemoval.RemovedToBecomeSuperGem)
            {
                gemView.ReadyToDestroy = true;
                completeCallback();
            }
            else if (gemRemovedEvent.Cause == GemRemovedEvent.CauseOfRemoval.MoshlingRespawn)
            {
                gemView.ReadyToDestroy = true;
                completeCallback();

                SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.GLUMP_FREED);
            }
            else
			{
				gemView.Explode(completeCallback);
			}

			// Boost and hammer removals restart the speed ramp, like a player action.
			if (gemRemovedEvent.Cause == GemRemovedEvent.CauseOfRemoval.BoostAction || gemRemovedEvent.Cause == GemRemovedEvent.CauseOfRemoval.HammerBoost)
			{
				ResetAcceleration();
			}

			ProcessGemChangedEvent(gemRemovedEvent.RemovedGemInfo, true);
        }

        /// <summary>
        /// Empty hammer hooks for removal, damage and tile change. The callers pass completion
        /// through them, so in these cases the event finishes only if an override calls the
        /// callback.
        /// </summary>
        protected virtual void ProcessHammerBoost(GemRemovedEvent gemInfo, Action completeCallback)
        {
        }

        protected virtual void ProcessHammerBoost(GemDamagedEvent gemDamagedEvent, Action completeCallback)
        {
        }

        protected virtual void ProcessHammerBoost(TileTypeChangedEvent tileTypeChangedEvent, Action completeCallback)
        {
        }

        /// <summary>
        /// Plays the creation sound for the listed gem types. Any other type plays nothing.
        /// </summary>
        private void PlaySoundForGemForm(GemType gemType)
        {
            switch (gemType)
            {
                case GemType.HORIZONTAL_CLEARER:
                case GemType.VERTICAL_CLEARER:
                    SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.STREAK_CREATE);
                    break;
                case GemType.AREA:
                    SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.BUBBLE_CREATE);
                    break;
                case GemType.NUKE:
                    SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.RAINBOW_CREATE);
                    break;
                case GemType.SMALL_SUPER_MERGE:
                    SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.MERGE_SMALL);
                    break;
                case GemType.MEDIUM_SUPER_MERGE:
                    SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.MERGE_MEDIUM);
                    break;
                case GemType.LARGE_SUPER_MERGE:
                    SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.MERGE_LARGE);
                    break;
                case GemType.LARGEST_SUPER_MERGE:
                    SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.COLLECTED_TREASURE);
                    break;
                case GemType.GLUMP:
                    SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.GLUMP_SPAWN);
                    break;
                case GemType.CREEP:
                    SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.SLUDGE_SPAWN);
                    break;
            }
        }

		/// <summary>
		/// Three spawn styles: special spawns pop in from scale 0 to 1 over FRAME_LENGTH, spawn
		/// tiles create the gem one cell toward Vector2Int.Up and slide it into its cell with the
		/// FALL move type, and board setup places it directly. Any other cause throws
		/// InvalidOperationException after the sound has played but before a view is created.
		/// </summary>
		protected virtual void ProcessGemSpawnedEvent(GemSpawnedEvent gemSpawnedEvent, Action completeCallback)
        {
            PlaySoundForGemForm(gemSpawnedEvent.SpawnedGem.Type);

			if ( ( gemSpawnedEvent.CauseOfGemSpawn == GemSpawnedEvent.CauseOfSpawn.SpecialGem ) || ( gemSpawnedEvent.CauseOfGemSpawn == GemSpawnedEvent.CauseOfSpawn.SpecialSpawn ) )
			{
				var gemView = CreateGemViewForGem( gemSpawnedEvent.SpawnedGem, gemSpawnedEvent.SpawnGridPosition );

				gemView.SetScale( 0 );
				var goTween = Go.to( gemView, FRAME_LENGTH, new GoTweenConfig().floatProp( "scale", 1f ).onComplete( thisTween =>
					{
						completeCallback();
					} ) );
				_activeTweens.Add( goTween );
				// The early return skips the ProcessGemChangedEvent call at the end of the method
				// for pop-in spawns.
				return;
			}
			else if ( gemSpawnedEvent.CauseOfGemSpawn == GemSpawnedEvent.CauseOfSpawn.SpawnTile )
			{
				Vector2Int aboveSpawnPosition = gemSpawnedEvent.SpawnGridPosition + Vector2Int.Up;

				Vector2 fallToPosition = GetPixelPositionForGridPosition( gemSpawnedEvent.SpawnGridPosition );
				GemView gemView = CreateGemViewForGem( gemSpawnedEvent.SpawnedGem, aboveSpawnPosition );
				gemView.MoveToPosition( fallToPosition, delegate
				{
					completeCallback();
				}, GoEaseType.Linear, GemView.GemMoveType.FALL );
			}
			else if ( gemSpawnedEvent.CauseOfGemSpawn == GemSpawnedEvent.CauseOfSpawn.BoardSetup )
			{
				CreateGemViewForGem( gemSpawnedEvent.SpawnedGem, gemSpawnedEvent.SpawnGridPosition );
				completeCallback();
			}
			else
			{
				throw new InvalidOperationException( "Unrecognised gem spawn cause " + gemSpawnedEvent.CauseOfGemSpawn.ToString() );
			}

			// Reached only by the spawn-tile and board-setup paths.
			ProcessGemChangedEvent( gemSpawnedEvent.SpawnedGem, false );
		}

        /// <summary>
        /// The clear sound is chosen from the tile's current type, before SetTileType replaces it.
        /// The hammer case is handed to the hammer hook, and completeCallback is also called at the
        /// end of the method.
        /// </summary>
        protected virtual void ProcessTileTypeChangedEvent(TileTypeChangedEvent tileTypeChangedEvent, Action completeCallback)
		{
			var newTileInfo = tileTypeChangedEvent.TileInfo;
			var tileView = GetTileViewForTile( newTileInfo.TileRef );

            if (tileTypeChangedEvent.CauseOfRemoval == GemRemovedEvent.CauseOfRemoval.HammerBoost)
            {
                ProcessHammerBoost(tileTypeChangedEvent, delegate 
                {
                    completeCallback();
                });
            }
            else {
                if (TileUtil.IsClearable(tileView.TileType))
                {
                    SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.CLEAR_GEL);
                }
                tileView.SetTileType(newTileInfo.Type);
               
            }
            completeCallback();
        }

		protected virtual void ProcessTeleportActivated(GemSwapEvent gemSwapEvent, Action swapCompletedCallback)
		{
		}

        /// <summary>
        /// The fly-over shoots at the locked position with the lock count and spawner type, and
        /// calls completeCallback when it finishes.
        /// </summary>
        protected virtual void ProcessLockTileChangedEvent(LockTileEvent lockTileEvent, Action completeCallback)
        {
            BurnieFlyOver.FlyOverAndShootAt(lockTileEvent.GemPosition, lockTileEvent.LockCount, lockTileEvent.SpawnerType, completeCallback);
        }

        protected virtual void ProcessLockedTileUpdateEvent(LockedTileUpdateEvent lockedTileUpdateEvent, Action completeCallback)
        {

        }

		/// <summary>
		/// A non-match swap plays the refusal sound, animates the swap and then swaps back. A valid
		/// swap picks a sound by the main gem's type and stops both views' movement when done. An
		/// invalid swap completes without animating. A teleport swap is handed to
		/// ProcessTeleportActivated.
		/// </summary>
		protected virtual void ProcessGemSwapEvent(GemSwapEvent gemSwapEvent, Action swapCompletedCallback)
		{
            GoEaseType swapEaseFunction = GoEaseType.Linear;
            Action moveCompletedCallback = null;
            bool nonMatchSwap = false;

			if ( gemSwapEvent.SwapType == GemSwapEvent.GemSwapType.NON_MATCH_SWAP )
			{
                SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.NO_SWAP);

                nonMatchSwap = true;
                swapEaseFunction = GoEaseType.CubicOut;

                // The delegate captures the swapCompletedCallback variable itself, so a
                // FirstSwapCompleted added later through ref in ActuallyDoSwap is included when
                // the swap back completes.
                moveCompletedCallback = delegate
				{
					SwapBackInvalidSwap( gemSwapEvent, swapCompletedCallback );
				};
			}
			else if ( gemSwapEvent.SwapType == GemSwapEvent.GemSwapType.VALID_SWAP )
            {
                if(gemSwapEvent.MainGemInfo.Type == GemType.HOME_TARGET)
                {
                    SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.MOSHLING_MOVE);
                }
                else if (GemUtils.IsGlumpGem(gemSwapEvent.MainGemInfo.Type))
                {
                    SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.GLUMP_MOVE);
                }
                else
                {
                    SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.SWAP);
                }

                swapEaseFunction = GoEaseType.CubicOut;

				moveCompletedCallback = delegate
				{
					var mainGemView = GetGemViewForGem( gemSwapEvent.MainGemInfo.GemRef );
					mainGemView.EndMovement();
					if ( gemSwapEvent.SecondaryGemInfo != null )
					{
						var secondaryGemView = GetGemViewForGem( gemSwapEvent.SecondaryGemInfo.GemRef );
						secondaryGemView.EndMovement();
					}
					swapCompletedCallback();
				};
			}
			else if ( gemSwapEvent.SwapType == GemSwapEvent.GemSwapType.INVALID_SWAP )
			{
				swapCompletedCallback();
				return;
			}
			else if ( gemSwapEvent.SwapType == GemSwapEvent.GemSwapType.TELEPORT_SWAP )
			{
				ProcessTeleportActivated( gemSwapEvent, swapCompletedCallback );
				return;
			}
            else
            {
                return;
            }

			// A swap of the home target waits until the HUD's home target display has finished
			// updating.
			if (gemSwapEvent.MainGemInfo.Type == GemType.HOME_TARGET)
            {
                GameVisuals.Instance._GameHUD._TargetBox._HomeTargetsUI.CallbackWhenFinishedUpdating(() => {
                    ActuallyDoSwap(nonMatchSwap, ref swapCompletedCallback, ref moveCompletedCallback, gemSwapEvent, swapEaseFunction);
                });
            }
            else
            {
                ActuallyDoSwap(nonMatchSwap, ref swapCompletedCallback, ref moveCompletedCallback, gemSwapEvent, swapEaseFunction);
            }
        }

        /// <summary>
        /// Calls the given action once every numbered slot has been marked complete. Example: with
        /// 2 slots, ActionComplete(1) does nothing and ActionComplete(0) then fires the action.
        /// Out-of-range indices are ignored, and any call after all slots are set fires the action
        /// again.
        /// </summary>
        class MultipleCallbacker
        {
            private bool[] _completes;
            private Action _completeAction = delegate { };

            public MultipleCallbacker(Action completeAction, int numCallbacks)
            {
                _completeAction = completeAction;
                _completes = new bool[numCallbacks];
                for (int i = 0; i < _completes.Length; i++)
                {
                    _completes[i] = false;
                }
            }
            public void ActionComplete(int count)
            {
                if (_completes == null || count < 0 || count >= _completes.Length)
                {
                    return;
                }

                _completes[count] = true;
                bool allComplete = true;
                for (int i = 0; i < _completes.Length; i++)
                {
                    if (_completes[i] == false)
                    {
                        allComplete = false;
                        break;
                    }
                }

                if (allComplete)
                {
                    _completeAction();
                }
            }
        }

        /// <summary>
        /// The ref parameters let FirstSwapCompleted be chained into the caller's delegate
        /// variables. Only the first swap of a turn chains it. A non-match swap attaches it to the
        /// final callback after the swap back and leaves _firstSwapStarted for SwapBackInvalidSwap
        /// to set. A valid swap attaches it to the move completion and marks the start here.
        /// </summary>
        private void ActuallyDoSwap(bool nonMatchSwap, ref Action swapCompletedCallback, ref Action moveCompletedCallback, GemSwapEvent gemSwapEvent, GoEaseType easeType = GoEaseType.Linear)
        {
            if (!_firstSwapStarted)
            {
                if (nonMatchSwap)
                {
                    swapCompletedCallback += FirstSwapCompleted;
                }
                else
                {
                    moveCompletedCallback += FirstSwapCompleted;
                    _firstSwapStarted = true;
                }
            }
            TileView mainGemTileView = null;
            TileView secondaryGemTileView = null;
            GemView mainGemView = null;
            GemView secondaryGemView = null;

            // Set initial locations
            if (gemSwapEvent.MainGemInfo != null)
            {
                // Each gem heads to the other gem's tile. The main gem needs the secondary tile's
                // view, and the secondary gem needs the main tile's view.
                mainGemView = GetGemViewForGem(gemSwapEvent.MainGemInfo.GemRef);
                secondaryGemTileView = GetTileViewForTile(gemSwapEvent.SecondaryGemTile);
            }

            if (gemSwapEvent.SecondaryGemInfo != null)
            {
                secondaryGemView = GetGemViewForGem(gemSwapEvent.SecondaryGemInfo.GemRef);
                mainGemTileView = GetTileViewForTile(gemSwapEvent.MainGemTile);
            }

            // With two gems, the completion waits for both moves through a two-slot
            // MultipleCallbacker. With one gem, only the main gem's move carries
            // moveCompletedCallback.
            if (mainGemView != null && secondaryGemView != null)
            {
                MultipleCallbacker callbacker = new MultipleCallbacker(moveCompletedCallback, 2);
                mainGemView.SwapToPosition(secondaryGemTileView.GetPosition(), delegate
                {
                    callbacker.ActionComplete(0);
                }, easeType);
                secondaryGemView.SwapToPosition(mainGemTileView.GetPosition(), delegate
                {
                    callbacker.ActionComplete(1);
                }, easeType);
            }
            else
            {
                if (mainGemView != null)
                {
                    mainGemView.SwapToPosition(secondaryGemTileView.GetPosition(), moveCompletedCallback, easeType);
                }
                if (secondaryGemView != null)
                {
                    secondaryGemView.SwapToPosition(mainGemTileView.GetPosition(), null, easeType);
                }
            }
            // Both gems are reported as changed at once, before the swap animation ends.
            // MainGemInfo is read here without a null check.
            ProcessGemChangedEvent(gemSwapEvent.MainGemInfo, false);
            if (gemSwapEvent.SecondaryGemInfo != null)
            {
                ProcessGemChangedEvent(gemSwapEvent.SecondaryGemInfo, false);
            }
        }

		/// <summary>
		/// TopRowChanged is raised before the new bounds are stored, so handlers that read
		/// MinVisibleBounds still see the old value. The setters then clamp the bounds, the visible
		/// tile sets are rebuilt, and ShowVisibleTiles runs again if tiles are being shown.
		/// </summary>
		protected virtual void ProcessVisibleBoundsChangedEvent(VisibleBoundsChangedEvent visibleBoundsChangedEvent, Action completeCallback)
		{
            this.TopRowChanged(visibleBoundsChangedEvent.MinVisibleBounds.y);

            MinVisibleBounds = visibleBoundsChangedEvent.MinVisibleBounds;
			MaxVisibleBounds = visibleBoundsChangedEvent.MaxVisibleBounds;
			UpdateVisibleTiles();
			if ( _showVisibleTiles )
			{
				ShowVisibleTiles();
			}
            completeCallback();
        }

        /// <summary>
        /// Picks the activation sound by special gem type. Types not listed are silent. The event
        /// completes at once.
        /// </summary>
        protected virtual void ProcessSpecialGemActivatedEvent(SpecialGemActivatedEvent specialGemActivatedEvent, Action completeCallback)
        {
            if (specialGemActivatedEvent.GemInfo.Type == GemType.HORIZONTAL_CLEARER || specialGemActivatedEvent.GemInfo.Type == GemType.VERTICAL_CLEARER)
            {
                SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.CLEAR_LINE);
            }
            else if (specialGemActivatedEvent.GemInfo.Type == GemType.AREA)
            {
                SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.BUBBLE_USE);
            }
            else if (specialGemActivatedEvent.GemInfo.Type == GemType.NUKE)
            {
                SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.RAINBOW_CLEAR);
            }
            else if (specialGemActivatedEvent.GemInfo.Type == GemType.SUPER_NUKE)
            {
                SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.COMBO_NANDN);
            }
            else if (specialGemActivatedEvent.GemInfo.Type == GemType.CROSS_CLEARER)
            {
                SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.COMBO_SANDS);
            }
            else if (specialGemActivatedEvent.GemInfo.Type == GemType.NUKE_ROWCOL)
            {
                SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.COMBO_SANDN);
            }
            else if (specialGemActivatedEvent.GemInfo.Type == GemType.SUPER_AREA)
            {
                SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.COMBO_AANDA);
            }
            else if (specialGemActivatedEvent.GemInfo.Type == GemType.AREA_NUKE)
            {
                SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.COMBO_AANDN);
            }
            else if (specialGemActivatedEvent.GemInfo.Type == GemType.AREA_ROW)
            {
                SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.COMBO_SANDA);
            }

            completeCallback();
        }

        /// <summary>
        /// The HUD turn count drops at once. The limiter then animates to the gem, and only after
        /// that do the hero effect and the removal report run, with the effect given
        /// completeCallback.
        /// </summary>
        protected virtual void ProcessHeroModeGemRemoval(GemRemovedEvent gemRemovedEvent, Action completeCallback)
        {
            GemView gemView = GetGemViewForGem(gemRemovedEvent.RemovedGemInfo.GemRef);

            GameVisuals.Instance._GameHUD.DecreaseTurnsForHeroMode();

            GameVisuals.Instance._GameHUD._Limiter.AnimateFromLimiterToPosition(gemRemovedEvent.GemPosition, delegate
            {
                gemView.HeroModeEffect(gemRemovedEvent.Cause, completeCallback);
                ProcessGemChangedEvent(gemRemovedEvent.RemovedGemInfo, true);
            });            
        }

        protected virtual void ProcessGemWillSwapEvent(GemWillSwapEvent gemWillSwapEvent, Action completeCallback)
        {

        }

		protected virtual void ProcessGlumpSpawnerChangedEvent(GlumpSpawnerChangedEvent glumpSpawnerChangedEvent, Action completeCallback)
		{

		}

        protected virtual void ProcessActivePlayerChangedEvent(ActivePlayerChangedEvent activePlayerChangedEvent)
        {
            _currentPlayer = activePlayerChangedEvent.NewActivePlayer;
        }

        /// <summary>
        /// TurnEnded resets the speed ramp and the first-swap flags, then the event completes.
        /// </summary>
        protected virtual void ProcessTurnCompleteEvent(TurnCompleteEvent boardChangedEvent, Action completeCallback)
		{
			TurnEnded();
            completeCallback();
        }

		/// <summary>
		/// Returns the centre of a cell: x = start.x + gx × (W + m) + W/2 and y = start.y - (gy ×
		/// (H + m) + H/2), where W and H are the tile size and m is the margin. Rows grow downward
		/// on screen. Example: cell (2, 1) has x = start.x + 2(W + m) + W/2.
		/// </summary>
		public virtual Vector2 GetPixelPositionForGridPosition(CommonTypes.Vector2Int gridPosition)
		{
			Vector2 tileSize = new Vector2(Defines.TileWidth * 0.5f, Defines.TileHeight * 0.5f);
			return new Vector2(_tilesStartPosition.x + gridPosition.x * (Defines.TileWidth + _tileMargin) + tileSize.x, _tilesStartPosition.y - (gridPosition.y * (Defines.TileHeight + _tileMargin) + tileSize.y));
		}

		/// <summary>
		/// Returns null for positions off the grid. Positions on the grid can still return null
		/// where no tile exists.
		/// </summary>
		public virtual TileRef GetTileRefForPosition( Vector2Int position )
		{
			if ( position.x < 0 || position.x >= _gridSize.width || position.y < 0 || position.y >= _gridSize.height )
			{
				return null;
			}
			return _tileRef[position.x, position.y];
		}

        public TileView[,] TileViews
        {
            get
            {
                return _tileViews;
            }
        }

		/// <summary>
		/// Null-safe: a null ref or an unmapped gem gives null.
		/// </summary>
		public virtual GemView GetGemViewForGem(GemRef gemRef)
		{
			if (gemRef != null && _modelToViewGemMapping.ContainsKey(gemRef))
			{
				return _modelToViewGemMapping[gemRef];
			}
			return null;
		}

		/// <summary>
		/// Null-safe like GetGemViewForGem, so GetTileViewForPosition can pass it the null that
		/// off-grid positions produce.
		/// </summary>
		public virtual TileView GetTileViewForTile(TileRef tileRef)
		{
			if (tileRef != null && _modelToViewTileMapping.ContainsKey(tileRef))
			{
				return _modelToViewTileMapping[tileRef];
			}
			return null;
		}

		public virtual TileView GetTileViewForPosition(Vector2Int tilePosition)
		{
			return GetTileViewForTile(GetTileRefForPosition(tilePosition));
		}

		/// <summary>
		/// The base class only records the flag. ProcessVisibleBoundsChangedEvent calls this again
		/// after each bounds change while the flag is set.
		/// </summary>
		public virtual void ShowVisibleTiles()
		{
			_showVisibleTiles = true;
		}

		public virtual void HideVisibleTiles()
		{
			_showVisibleTiles = false;
		}

		/// <summary>
		/// The flag is set before the queued actions run, so any action that registers another
		/// callback through WhenFirstSwapCompleted runs it at once instead of adding it to the list
		/// being iterated.
		/// </summary>
		protected virtual void FirstSwapCompleted()
		{
			_firstSwapCompleted = true;
			foreach( var action in _onFirstSwapCompletedCallbacks )
			{
				action();
			}
			_onFirstSwapCompletedCallbacks.Clear();
		}

        /// <summary>
        /// Only for non-match swaps. Each gem stops its current movement and eases back to its own
        /// original tile. Only the secondary gem's return carries swapCompletedCallback.
        /// </summary>
        protected virtual void SwapBackInvalidSwap(GemSwapEvent gemSwapEvent, Action swapCompletedCallback)
        {
            _firstSwapStarted = true;
            // Swap back

            var easeFunction = GoEaseType.CubicOut;

            if (gemSwapEvent.SwapType == GemSwapEvent.GemSwapType.NON_MATCH_SWAP)
            {

                // Set initial locations
                if (gemSwapEvent.MainGemInfo != null)
                {
                    var gemView = GetGemViewForGem(gemSwapEvent.MainGemInfo.GemRef);
                    var tileView = GetTileViewForTile(gemSwapEvent.MainGemTile);
                    gemView.EndMovement();
                    gemView.SwapToPosition(tileView.GetPosition(), null, easeFunction);
                }

                if (gemSwapEvent.SecondaryGemInfo != null)
                {
                    var gemView = GetGemViewForGem(gemSwapEvent.SecondaryGemInfo.GemRef);
                    var tileView = GetTileViewForTile(gemSwapEvent.SecondaryGemTile);
                    gemView.EndMovement();
                    gemView.SwapToPosition(tileView.GetPosition(), swapCompletedCallback, easeFunction);
                }
            }
        }

        /// <summary>
        /// Returns the fraction of a move completed after timeElapsed, using a cubic ease-out from
        /// 0 to 1 clamped to that range.
        /// </summary>
        protected virtual float CubicEaseFunction(float timeElapsed, float totalTime)
        {
            return Mathf.Clamp01(GoEaseCubic.EaseOut(timeElapsed, 0.0f, 1.0f, totalTime));
        }

        /// <summary>
        /// Runs the callback now if this turn's first swap has already finished. Otherwise it is
        /// queued for FirstSwapCompleted.
        /// </summary>
        public virtual void WhenFirstSwapCompleted(Action callback)
		{
			if ( _firstSwapCompleted )
			{
				callback();
			}
			else
			{
				_onFirstSwapCompletedCallbacks.Add( callback );
			}
		}

		public virtual void TurnEnded()
		{
			ResetAcceleration();
			_firstSwapStarted = false;
			_firstSwapCompleted = false;
		}

		/// <summary>
		/// Animates the first possible match. Setting the deadline to -1 stops Update from starting
		/// another hint meanwhile. Each gem pulses to 1.2 scale and a colour above white for 6
		/// ping-pong iterations of 0.5 seconds. When a tween ends, the next hint is scheduled 3
		/// seconds later.
		/// </summary>
		protected virtual void ShowHint()
		{
		    if (_possibleMatches == null)
		    {
                return;
            }

            var possibleMatch = _possibleMatches.FirstOrDefault();
            if (possibleMatch == null)
            {
                return;
            }

            _timeToShowHint = -1;

            var config = new GoTweenConfig().floatProp("scale", 1.2f).colorProp("Color", new Color(1.5f, 1.5f, 1.5f, 1.0f)).setIterations(6, GoLoopType.PingPong).onComplete((
				thisTween) =>
			{
				_timeToShowHint = Time.time + TIME_BETWEEN_HINT_REPEATS;
			} );

            foreach (var gemInfo in possibleMatch.AllGems)
            {
                var gemView = GetGemViewForGem(gemInfo.GemRef);
                if (gemView != null)
                {
                    _activeHintTweens.Add(Go.to(gemView, 0.5f, config));
                }
            }
        }

		protected virtual void ResetAcceleration()
		{
			_accelerationStartTime = Time.time;
		}

    	/// <summary>
    	/// LevelTileData is read row-major, so cell (x, y) is at y × width + x. Example: width 9
    	/// and cell (2, 3) give index 29. Min starts at int.MaxValue and Max at int.MinValue, so
    	/// the first occupied tile sets all four bounds. Example: occupied columns 1 to 6 give
    	/// ActualWidth 6.
    	/// </summary>
    	protected void CalculateBoardBounds( LevelDescription levelDescription ) 
		{
			MinX = int.MaxValue;
			MinY = int.MaxValue;
			MaxX = int.MinValue;
            MaxY = int.MinValue;

            for (int x = 0; x < levelDescription.LevelSize.width; ++x)
            {
                for (int y = 0; y < levelDescription.LevelSize.height; ++y)
                {
                    int index = y * levelDescription.LevelSize.width + x;
                    var tileType = (TileType)levelDescription.LevelTileData[index];
                    if (TileUtil.IsOccupied(tileType))
                    {
                        MinY = Mathf.Min(MinY, y);
                        MinX = Mathf.Min(MinX, x);
                        MaxY = Mathf.Max(MaxY, y);
                        MaxX = Mathf.Max(MaxX, x);
                    }
                }
            }
            _actualWidth = MaxX - MinX + 1;
            _actualHeight = MaxY - MinY + 1;
        }

	    public abstract void ProcessGemWentThroughPortalEvent(GemWentThroughPortalEvent portalEvent, System.Action completeCallback);

	    public abstract void ProcessGemJumpedToConveyorBeltStartEvent( GemJumpedToConveyorBeltStartEvent conveyorBeltEvent, System.Action completeCallback);

	    /// <summary>
	    /// Called by the replace, spawn, swap and remove handlers. removed is true only for
	    /// removals.
	    /// </summary>
	    protected abstract void ProcessGemChangedEvent(GemInfo gemInfo, bool removed);

	    protected abstract UnityEngine.Vector2 GetPosition();

	    /// <summary>
	    /// Board offsets. StopBoardScroll resets xOffset to 0.
	    /// </summary>
	    public float yOffset { get; set; }

	    public float xOffset { get; set; }

	    /// <summary>
	    /// Forwards to the abstract GetScale and SetScale, so that tweens can animate a property
	    /// named "scale".
	    /// </summary>
	    public float scale
	    {
	        get { return GetScale(); }
	        set { SetScale(value); }
	    }

		protected abstract float GetScale();

	    protected abstract void SetScale(float scale);

	    protected abstract void ProcessTilesCreatedEvent(TilesCreatedEvent tileCreatedEvent, System.Action completeCallback);

        protected abstract void ProcessClearBoardEvent(ClearBoardEvent clearBoardEvent, System.Action completeCallback);

	    /// <summary>
	    /// Called by Update for each view flagged ReadyToDestroy, after its tweens are killed.
	    /// </summary>
	    public abstract void RemoveGem( GemRef gemRef );

	    public abstract Vector2Int GetModelPositionFromWorldPosition(UnityEngine.Vector3 worldSpacePosition);

	    public abstract Vector2Int GetModelPositionFromScreenPosition(UnityEngine.Vector3 screenSpacePosition);

	    /// <summary>
	    /// Used by the spawn and replace handlers, which must keep _modelToViewGemMapping able to
	    /// find the new view.
	    /// </summary>
	    public abstract GemView CreateGemViewForGem(GemInfo gemInfo, CommonTypes.Vector2Int gemPosition, bool removeOldReferencesFirst = false);

	    public abstract void ProcessScoreChangedEvent( ScoreChangedEvent scoreChangedEvent );

	    /// <summary>
	    /// GemStartedMoving and GemStoppedMoving bracket each animated move in
	    /// ProcessGemMovedEvent. The stop call runs just before the move's completion callback.
	    /// </summary>
	    public abstract void GemStartedMoving(GemMovedEvent gemMovedEvent);

	    public abstract void GemStoppedMoving( GemRef gem );

        /// <summary>
        /// Shape of an idle shine wave: column by column, along diagonals from the top-left, or in
        /// rings around a chosen gem.
        /// </summary>
        protected enum IdleTransitionType
        {
            LEFT_TO_RIGHT,
            TOPLEFT_TO_BOTTOMRIGHT,
            RIPPLE_FROM_GEM
        }
    }
}
