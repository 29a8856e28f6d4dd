/*
 * Drives the in-level HUD for a match-3 board. Setup configures the limiter, score box, star meter
 * and owl callbacks for each level, and the first Setup subscribes OnModelChangedEventViewed to
 * the controller's viewed model events, which are routed by type to the panels. An active-player
 * change picks which target panel to show from the level mode. Score changes spawn pooled floating
 * ScoreItems, which Update returns to the pool after their completion callback. The reshuffle owl
 * sequence starts at ShowOwlDipAnimation, which stores the action that TriggerReshuffle later
 * runs; Reset undoes the subscription and ResetForRetry clears per-attempt state.
 */
using System;
using System.Collections.Generic;
using Match3;
using UnityEngine;

public class GameHUDUI : MonoBehaviour, BoardEventSystem.BoardEventListener
{
	public LimiterHUDUI _Limiter;

	public ScoreBoxHUDUI _ScoreBox;

	public StarMeterHUDUI _StarMeter;

	public TargetBoxHUDUI _TargetBox;

	public HeroModeHUDUI _HeroModeUI;

	public BoostHintHUDUI _BoostHintHUDUI;

	public GameObject _GameScoresRoot;

	public ScoreItem _ScoreItemPrefab;

	public ReshuffleMessageHUDUI _ReshuffleMessageHUDUI;

	public UITexture _BackgroundFader;

	public GameObject _FezOwlReshuffle;

	public GameObject _FezOwl;

	private const int MAX_NUM_SCORES_IN_POOL = 8;

	public float _BackgroundFaderMaxAlpha = 0.5f;

	private ObjectPool _scoreItems;

	/// <summary>
	/// Score items currently on screen; an item stays here from the moment it is taken from the
	/// pool until Update or ReturnAllScoreItems gives it back.
	/// </summary>
	private List<ScoreItem> _activeScoreItems = new List<ScoreItem>();

	/// <summary>
	/// Filled by each ScoreItem's completion callback and drained in the next Update, which does
	/// the actual removal and pool return.
	/// </summary>
	private List<ScoreItem> _scoresToRemove = new List<ScoreItem>();

    /// <summary>
    /// True until the first Setup; only that Setup subscribes to ModelChangedEventViewed, so later
    /// Setups do not add a second handler.
    /// </summary>
    private bool _firstSetup = true;

    private bool _isGateLevel;
	
	private bool _isEnabled = true;

    private bool _heroModeStarted;

    private bool _shouldUpdateTimer;

    /// <summary>
    /// Set by ShowOwlDipAnimation; TriggerReshuffle invokes it with no null check, so it must be
    /// set before either owl callback can reach TriggerReshuffle.
    /// </summary>
    private Action _triggerReshuffleAction;

	public bool IsEnabled
	{
		get
		{
			return _isEnabled;
		}
		set
		{
			_isEnabled = value;
			// Applies the value to the UIButtons found under this object at the moment of setting;
			// buttons created afterwards keep their own state.
			UIButton[] componentsInChildren = GetComponentsInChildren<UIButton>();
			foreach (UIButton uIButton in componentsInChildren)
			{
				uIButton.isEnabled = _isEnabled;
			}
		}
	}

	/// <summary>
	/// Clears per-attempt state but keeps the model event subscription, unlike Reset; every
	/// floating score item goes back to the pool.
	/// </summary>
	public void ResetForRetry()
	{
		_Limiter.ResetForRetry();
		_HeroModeUI.ResetForRetry();
		_TargetBox.Reset();
		_heroModeStarted = false;
		_shouldUpdateTimer = false;
		ReturnAllScoreItems();
	}

	/// <summary>
	/// Seeded from the level's limiter value in Setup, lowered by RoundCompleteEvent and
	/// DecreaseTurnsForHeroMode, raised by ExtraTurnsAwardedEvent.
	/// </summary>
	public int TurnsRemaining {get; private set; }

	protected void Awake()
	{
		// The score pool lookup waits until scene dependencies report ready; until then
		// _scoreItems stays null and ProcessScoreChangedEvent has no pool to draw from.
		SingletonBehaviour<SceneDependencies>.Instance.WhenDependenciesReady(WhenDependenciesAreReady);
	}

	private void WhenDependenciesAreReady()
	{
		// Skips the lookup once a pool has already been obtained.
		if (_scoreItems == null)
		{
			SingletonBehaviour<GameObjectPoolContainer>.WhenReady(delegate
			{
				// The score items' pool, which the pool container's scene holds, is made here when it is not
				// there; one made by an earlier game lost its template with that game's scene and gets this one.
				ObjectPool existing = Array.Find(SingletonBehaviour<GameObjectPoolContainer>.Instance.GetComponentsInChildren<ObjectPool>(), pool => pool.name == string.Format("ObjectPool_{0}", _ScoreItemPrefab));
				if (existing == null)
					SingletonBehaviour<GameObjectPoolContainer>.Instance.CreatePoolForObject(_ScoreItemPrefab, 2, GameObjectPoolContainer.ActiveScene.InGame);
				else if (existing.ObjectToInstantiate == null)
					existing.CreatePool(_ScoreItemPrefab, 2);
				// Runs after either branch, so the pool is fetched from the container whether it
				// was just created, refilled or already complete.
				_scoreItems = SingletonBehaviour<GameObjectPoolContainer>.Instance.GetPoolForObject(_ScoreItemPrefab);
			});
		}
	}

	public void Setup(LevelDescription levelDescription)
	{
		_isGateLevel = levelDescription.IsGateLevel;
		// All three panels start hidden; SetupUIForPlayer turns the limiter and, per level mode,
		// the score and target boxes back on when the active-player event arrives.
		_TargetBox.gameObject.SetActive(false);
		_ScoreBox.gameObject.SetActive(false);
		_Limiter.gameObject.SetActive(false);
		if (_BackgroundFader != null)
		{
			_BackgroundFader.gameObject.SetActive(false);
		}
		if (_firstSetup)
		{
			SingletonBehaviour<Match3Controller>.Instance.ModelChangedEventViewed += OnModelChangedEventViewed;
		}
		_Limiter.Setup(levelDescription.LimiterType, levelDescription.IsBossBattle, levelDescription.UseLimiterSfx);
        TurnsRemaining = Convert.ToInt32(levelDescription.LimiterValue);
		_ScoreBox.Setup();
		_ScoreBox.SetScore(0, false);
		_BoostHintHUDUI.Setup(levelDescription);
		_StarMeter.SetupWithScoreTargets(levelDescription.ScoreStarBoundaries);
		// Turns levels show the count at once; time levels draw the timer now and, through
		// _shouldUpdateTimer, again every frame in Update; other limiter types do neither.
		if (levelDescription.LimiterType == LevelDescription.LevelLimiterType.Turns)
		{
			UpdateTurnsRemainingText(false);
		}
		if (levelDescription.LimiterType == LevelDescription.LevelLimiterType.Time)
		{
			UpdateTimer();
		}
		_shouldUpdateTimer = levelDescription.LimiterType == LevelDescription.LevelLimiterType.Time;
		_firstSetup = false;
		// The owl controller gets a callback only when the target box shows the top character;
		// that callback starts the reshuffle animation.
		if (_TargetBox.ShowingTopCharacter)
		{
			_FezOwl.GetComponent<FezOwlController>().Setup(delegate
			{
				ShowReshuffleAnimation();
			});
		}
		// The first callback hides the reshuffle owl and then either pops the top owl back up or
		// reshuffles; the second runs the stored reshuffle action directly.
		_FezOwlReshuffle.GetComponent<FezOwlReshuffle>().Setup(delegate
		{
			ShowOwlPopBackUpAnimation();
		}, delegate
		{
			TriggerReshuffle();
		});
	}

	private void TriggerReshuffle()
	{
		_triggerReshuffleAction();
	}

	public void ShowReshuffleAnimation()
	{
		_FezOwlReshuffle.gameObject.SetActive(true);
		_FezOwlReshuffle.GetComponent<Animation>().Play();
	}

	private void ShowOwlPopBackUpAnimation()
	{
		_FezOwlReshuffle.gameObject.SetActive(false);
		// Without the top character there is no owl to pop back up, so the reshuffle action runs
		// here instead.
		if (_TargetBox.ShowingTopCharacter)
		{
			_FezOwl.GetComponent<Animation>().Play("FezHUD_PopBackUp");
		}
		else
		{
			TriggerReshuffle();
		}
	}

	/// <summary>
	/// Entry point of the reshuffle sequence. With the top character shown the owl dips with a
	/// 0.3-second cross-fade and the next step is left to the callback handed to FezOwlController
	/// in Setup; without it the reshuffle animation starts at once.
	/// </summary>
	public void ShowOwlDipAnimation(Action triggerReshuffleAction)
	{
		_triggerReshuffleAction = triggerReshuffleAction;
		if (_TargetBox.ShowingTopCharacter)
		{
			_FezOwl.GetComponent<Animation>().CrossFade("FezHUD_Dip", 0.3f);
		}
		else
		{
			ShowReshuffleAnimation();
		}
	}

	public void ShowReshuffleMessage(Action completeCallback)
	{
		_ReshuffleMessageHUDUI.ShowReshuffleMessage(completeCallback);
	}

	public void ShowReshuffleFailureMessage(Action completeCallback)
	{
		_ReshuffleMessageHUDUI.ShowReshuffleFailedMessage(completeCallback);
	}

	public void ShowBackgroundFader()
	{
		// Fades the fader from 0 to _BackgroundFaderMaxAlpha over half a second; with the default
		// 0.5 it ends half-opaque. Does nothing when no fader is assigned.
		if (!(_BackgroundFader == null))
		{
			_BackgroundFader.gameObject.SetActive(true);
			_BackgroundFader.alpha = 0f;
			Go.to(_BackgroundFader, 0.5f, new GoTweenConfig().floatProp("alpha", _BackgroundFaderMaxAlpha));
		}
	}

	public void HideBackgroundFader()
	{
		if (!(_BackgroundFader == null))
		{
			// Alpha is snapped to the maximum first, so the fade-out always starts from full
			// strength even if the fade-in had not finished; the object is deactivated only when
			// the tween completes.
			_BackgroundFader.alpha = _BackgroundFaderMaxAlpha;
			Go.to(_BackgroundFader, 0.5f, new GoTweenConfig().floatProp("alpha", 0f).onComplete(delegate
			{
				_BackgroundFader.gameObject.SetActive(false);
			}));
		}
	}

	public void Reset()
	{
		// Unsubscribes from viewed model events; because _firstSetup stays false, a later Setup on
		// this instance does not subscribe again.
		SingletonBehaviour<Match3Controller>.Instance.ModelChangedEventViewed -= OnModelChangedEventViewed;
		_heroModeStarted = false;
		if (_TargetBox != null)
		{
			_TargetBox.Reset();
		}
		_HeroModeUI.Reset();
	}

	private void OnModelChangedEventViewed(ModelChangedEvent modelChangedEvent)
	{
		// Each event goes to at most one handler, chosen by runtime type in this order; the boost
		// hint panel sees every event, handled or not.
		if (modelChangedEvent is ActivePlayerChangedEvent)
		{
			ProcessActivePlayerSwitchEvent((ActivePlayerChangedEvent)modelChangedEvent);
		}
		else if (modelChangedEvent is ScoreChangedEvent)
		{
			ProcessScoreChangedEvent((ScoreChangedEvent)modelChangedEvent);
		}
		else if (modelChangedEvent is GameEndedEvent)
		{
			ProcessGameEndedEvent((GameEndedEvent)modelChangedEvent);
		}
		else if (modelChangedEvent is LevelModeChangedEvent)
		{
			ProcessLevelModeChangedEvent((LevelModeChangedEvent)modelChangedEvent);
		}
		else if (modelChangedEvent is RoundCompleteEvent)
		{
			ProcessRoundCompleteEvent((RoundCompleteEvent)modelChangedEvent);
		}
		else if (modelChangedEvent is ExtraTurnsAwardedEvent)
		{
			ProcessExtraTurnsAwardEvent((ExtraTurnsAwardedEvent)modelChangedEvent);
		}
		else if (modelChangedEvent is HeroModeStartedEvent)
		{
			ProcessHeroModeStartedEvent((HeroModeStartedEvent)modelChangedEvent);
		}
		else if (modelChangedEvent is HeroModeEndedEvent)
		{
			ProcessHeroModeEndedEvent((HeroModeEndedEvent)modelChangedEvent);
		}
		else if (modelChangedEvent is HarvestGemCollectedEvent)
		{
			ProcessHarvestGemCollected((HarvestGemCollectedEvent)modelChangedEvent);
		}
		else if (modelChangedEvent is HomeMoveEvent)
		{
			ProcessHomeMoveEvent((HomeMoveEvent)modelChangedEvent);
		}
		_BoostHintHUDUI.OnModelChangedEventViewed(modelChangedEvent);
	}

	private void ProcessHarvestGemCollected(HarvestGemCollectedEvent harvestGemCollectedEvent)
	{
		// The gem effect is placed at the collected tile's position expressed in the harvest
		// targets panel's local space.
		Vector3 vector = GetTilePositionInThisSpace(harvestGemCollectedEvent.HarvestGemPosition, _TargetBox._HarvestTargetsUI.gameObject);
		_TargetBox._HarvestTargetsUI.ShowGemEffect(harvestGemCollectedEvent.HarvestGemColor, vector);
	}

	public void HandleGameContinuePurchased()
	{
		if (_Limiter != null)
		{
			_Limiter.HandleGameContinuePurchased();
		}
	}

	private void ProcessGameEndedEvent(GameEndedEvent gameEndedEvent)
	{
		SingletonBehaviour<Match3Controller>.Instance.HandleGameEndedEvent(gameEndedEvent);
		SingletonBehaviour<SoundManager>.Instance.SwitchPreset(SoundManager.Presets.LEVEL_END);
	}

	private void ProcessExtraTurnsAwardEvent(ExtraTurnsAwardedEvent extraTurnsAwardedEvent)
	{
		TurnsRemaining += extraTurnsAwardedEvent.TurnsAwarded;
		// Interim values are shown here, unlike the per-round decrement.
		UpdateTurnsRemainingText(true);
	}

	private void ProcessBossMechanicsBeginning(BossModeMachanicsBeginning bossModeEvent, Action processedCallback)
	{
		_TargetBox.BossMechanicsBeginning(processedCallback);
	}

	private void ProcessRoundCompleteEvent(RoundCompleteEvent roundCompleteEvent)
	{
		// Clamped at zero: with 0 turns left a further round leaves 0, not -1.
		TurnsRemaining--;
		if (TurnsRemaining < 0)
		{
			TurnsRemaining = 0;
		}
		UpdateTurnsRemainingText(false);
	}

	public void UpdateTurnsRemainingText(bool showInterimValues)
	{
		_Limiter.SetTurnsLeft(TurnsRemaining, showInterimValues);
	}

    private void ProcessLevelModeChangedEvent(LevelModeChangedEvent levelChangedEvent)
	{
		// Each mode casts LevelModeInfo to its own info type, so the event's mode type and info
		// must match or the cast throws InvalidCastException; modes not listed here change
		// nothing.
		switch (levelChangedEvent.LevelModeType)
		{
		case LevelDescription.LevelModeType.Harvest:
		{
			Dictionary<int, int> harvestTargets = ((HarvestLevelModeInfo)levelChangedEvent.LevelModeInfo).HarvestTargets;
			_TargetBox._HarvestTargetsUI.HarvestTotalsChanged(harvestTargets);
			break;
		}
		case LevelDescription.LevelModeType.Drop:
			_TargetBox._DroppableTargetUI.DroppableRemainingChanged((DropLevelModeInfo)levelChangedEvent.LevelModeInfo);
			break;
		case LevelDescription.LevelModeType.Clear:
			_TargetBox._ClearUI.ClearLevelModeChanged((ClearLevelModeInfo)levelChangedEvent.LevelModeInfo);
			break;
		case LevelDescription.LevelModeType.Home:
		{
			HomeLevelModeInfo modeInfo = (HomeLevelModeInfo)levelChangedEvent.LevelModeInfo;
			_TargetBox._HomeTargetsUI.UpdateWithHomeLevelModeInfo(modeInfo);
			_TargetBox.UpdateWithHomeLevelModeInfo(modeInfo);
			break;
		}
		case LevelDescription.LevelModeType.Dig:
			_TargetBox._DigUI.UpdateWithDigLevelInfo((DigLevelModeInfo)levelChangedEvent.LevelModeInfo);
			break;
		}
	}

    private void ProcessScoreChangedEvent(ScoreChangedEvent modelChangedEvent)
	{
		// TotalScore drives the score box and star meter, while the ScoreDelta held in newScore is
		// what gets handed to the floating item.
		int score = modelChangedEvent.TotalScore;
        int newScore = modelChangedEvent.ScoreDelta;
		_ScoreBox.SetScore(score, true);
		_StarMeter.UpdateWithNewScore(score);
		// The Vector3 from GetTilePositionInThisSpace is narrowed to Vector2 here, dropping z.
		Vector2 scorePosition = GetTilePositionInThisSpace(modelChangedEvent.Position, _GameScoresRoot);
		ScoreItem spawnedObject = _scoreItems.GetPooledObject() as ScoreItem;
		_activeScoreItems.Add(spawnedObject);
		// The completion callback only queues the item; Update does the removal and pool return.
		spawnedObject.Setup(_GameScoresRoot, scorePosition, newScore, modelChangedEvent.GemColor, delegate
		{
			_scoresToRemove.Add(spawnedObject);
		});
	}

	/// <summary>
	/// Maps a board tile into localSpaceGO's local space: the board camera under GameViewRoot turns
	/// the tile's world position into a screen point whose z is its distance from that camera, the
	/// in-front camera turns it back into world space at that depth, and the target transform
	/// converts it to local coordinates. Returns Vector3.zero when the game view, board view or
	/// tile view is missing.
	/// </summary>
	public Vector3 GetTilePositionInThisSpace(CommonTypes.Vector2Int tilePosition, GameObject localSpaceGO)
	{
		Vector3 zero = Vector3.zero;
		GameView gameView = SingletonBehaviour<Match3Controller>.Instance.GameView;
		if (gameView != null && gameView.BoardView != null)
		{
			BoardView boardView = gameView.BoardView;
			TileView tileViewForPosition = boardView.GetTileViewForPosition(tilePosition);
			if (tileViewForPosition != null)
			{
				Camera componentInChildren = SingletonBehaviour<GameViewRoot>.Instance.GetComponentInChildren<Camera>();
				Camera inFrontCamera = SingletonBehaviour<GameVisuals>.Instance._InFrontCamera;
				Vector3 position = componentInChildren.WorldToScreenPoint(tileViewForPosition._GameObject.transform.position);
				Vector3 position2 = inFrontCamera.ScreenToWorldPoint(position);
				Vector3 result = localSpaceGO.transform.InverseTransformPoint(position2);
				zero = result;
			}
		}
		return zero;
	}

	private void ProcessActivePlayerSwitchEvent(ActivePlayerChangedEvent activePlayerChangedEvent)
	{
		SetupUIForPlayer(activePlayerChangedEvent);
	}

	private void ProcessHeroModeStartedEvent(HeroModeStartedEvent heroModeStartedEvent)
	{
		// The sound plays only for a nonzero tier and the preset switches on every started event,
		// but ShowHeroMode runs only for the first one until a reset clears _heroModeStarted.
		if (heroModeStartedEvent.HeroModeTier != 0)
		{
			SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.GO_BANANAS);
		}
		SingletonBehaviour<SoundManager>.Instance.SwitchPreset(SoundManager.Presets.LEVEL_END);
		if (!_heroModeStarted)
		{
			_HeroModeUI.ShowHeroMode(heroModeStartedEvent.HeroModeTier);
			_heroModeStarted = true;
		}
	}

	private void ProcessHeroModeEndedEvent(HeroModeEndedEvent heroModeEndedEvent)
	{
		// EventComplete is sent only if ShowHeroMode ran.
		if (_heroModeStarted)
		{
			_HeroModeUI.EventComplete();
		}
	}

	public void DecreaseTurnsForHeroMode()
	{
		// Lowers the count by one with no lower bound and refreshes the limiter without interim
		// values.
		TurnsRemaining--;
		UpdateTurnsRemainingText(false);
	}

    private void ProcessHomeMoveEvent(HomeMoveEvent homeMoveEvent)
	{
		// Home moves are shown only while the home targets panel is active.
		if (_TargetBox._HomeTargetsUI.gameObject.activeSelf)
		{
			Vector3 vector = GetTilePositionInThisSpace(homeMoveEvent.Position, _TargetBox._HomeTargetsUI.gameObject);
			_TargetBox._HomeTargetsUI.HandleHomeMove(homeMoveEvent.Colour, vector);
		}
	}

	private void SetupUIForPlayer(ActivePlayerChangedEvent activePlayerChangedEvent)
	{
		// The limiter is always shown; the score and target boxes depend on the mode, and the
		// default branch hides both.
		_Limiter.gameObject.SetActive(true);
		LevelDescription.LevelModeType levelModeType = activePlayerChangedEvent.LevelModeType;
		switch (levelModeType)
		{
		case LevelDescription.LevelModeType.Score:
			SetupScoreIndicator();
			break;
		case LevelDescription.LevelModeType.Harvest:
		{
			HarvestLevelModeInfo harvestLevelModeInfo = (HarvestLevelModeInfo)activePlayerChangedEvent.LevelModeInfo;
			// Boss harvest is decided from the controller's current LevelDescription, not from the
			// event.
			if (SingletonBehaviour<Match3Controller>.Instance.LevelDescription.IsBossBattle)
			{
				SetupBossHarvestTargets(harvestLevelModeInfo);
			}
			else
			{
				SetupHarvestTargets(harvestLevelModeInfo);
			}
			break;
		}
		case LevelDescription.LevelModeType.Drop:
			SetupDroppableTarget((DropLevelModeInfo)activePlayerChangedEvent.LevelModeInfo);
			break;
		case LevelDescription.LevelModeType.Clear:
			SetupClearUI((ClearLevelModeInfo)activePlayerChangedEvent.LevelModeInfo);
			break;
		case LevelDescription.LevelModeType.Dig:
			SetupDigUI((DigLevelModeInfo)activePlayerChangedEvent.LevelModeInfo);
			break;
		case LevelDescription.LevelModeType.SuperMerge:
			SetupSuperMergeUI((SuperMergeLevelModeInfo)activePlayerChangedEvent.LevelModeInfo);
			break;
		case LevelDescription.LevelModeType.Home:
			SetupPathTargets((HomeLevelModeInfo)activePlayerChangedEvent.LevelModeInfo);
			break;
		default:
			HideLevelSpecificElements();
			break;
		}
		// Gate levels hide the score box after the mode setup, overriding any mode that turned it
		// on.
		if (_isGateLevel)
		{
			_ScoreBox.gameObject.SetActive(false);
		}
	}

	private void Update()
	{
		if (_shouldUpdateTimer)
		{
			UpdateTimer();
		}
		foreach (ScoreItem item in _scoresToRemove)
		{
			// The Contains check means an item queued twice, or already returned by
			// ReturnAllScoreItems, goes back to the pool only once.
			if (_activeScoreItems.Contains(item))
			{
				_activeScoreItems.Remove(item);
				_scoreItems.ReturnToPool(item);
			}
		}
		_scoresToRemove.Clear();
	}

	private void ReturnAllScoreItems()
	{
		// Returns every active item whether or not its completion callback fired, and clears the
		// queue so Update processes no stale entries.
		foreach (ScoreItem activeScoreItem in _activeScoreItems)
		{
			_scoreItems.ReturnToPool(activeScoreItem);
		}
		_activeScoreItems.Clear();
		_scoresToRemove.Clear();
	}

	private void SetupScoreIndicator()
	{
		_ScoreBox.gameObject.SetActive(true);
		_TargetBox.gameObject.SetActive(true);
		_TargetBox.SetupForScore(SingletonBehaviour<Match3Controller>.Instance.LevelDescription.ScoreTarget);
	}

	private void SetupHarvestTargets(HarvestLevelModeInfo harvestLevelModeInfo)
	{
		_ScoreBox.gameObject.SetActive(true);
		_TargetBox.gameObject.SetActive(true);
		_TargetBox.SetupForHarvest(harvestLevelModeInfo);
	}

	private void SetupBossHarvestTargets(HarvestLevelModeInfo harvestLevelModeInfo)
	{
		SetupHarvestTargets(harvestLevelModeInfo);
		_TargetBox.ShowBoss();
	}

	private void SetupPathTargets(HomeLevelModeInfo homeLevelModeInfo)
	{
		_ScoreBox.gameObject.SetActive(true);
		_TargetBox.gameObject.SetActive(true);
		_TargetBox.SetupForHome(homeLevelModeInfo);
	}

	private void SetupBossTargetsForPlayer(HarvestLevelModeInfo harvestLevelModeInfo, PlayerRef playerRef)
	{
		_ScoreBox.gameObject.SetActive(true);
		_TargetBox.gameObject.SetActive(true);
		_TargetBox.SetupForBoss(harvestLevelModeInfo, playerRef);
	}

	private void SetupDroppableTarget(DropLevelModeInfo dropLevelModeInfo)
	{
		_ScoreBox.gameObject.SetActive(true);
		_TargetBox.gameObject.SetActive(true);
		// Reads the moshling reward from the live board view, so GameView and its BoardView must
		// exist when the active-player event arrives; SetupDigUI has the same need.
		Moshling moshlingReward = SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView.GetMoshlingReward();
		_TargetBox.SetupForDrop(dropLevelModeInfo, moshlingReward);
	}

	private void SetupDigUI(DigLevelModeInfo digLevelModeInfo)
	{
		_ScoreBox.gameObject.SetActive(true);
		_TargetBox.gameObject.SetActive(true);
		Moshling moshlingReward = SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView.GetMoshlingReward();
		_TargetBox.SetupForDig(digLevelModeInfo, moshlingReward);
	}

	private void SetupSuperMergeUI(SuperMergeLevelModeInfo superMergeLevelInfo)
	{
		_ScoreBox.gameObject.SetActive(true);
		_TargetBox.gameObject.SetActive(true);
		_TargetBox.SetupForMerge();
	}

	private void SetupClearUI(ClearLevelModeInfo clearLevelModeInfo)
	{
		_ScoreBox.gameObject.SetActive(true);
		_TargetBox.gameObject.SetActive(true);
		_TargetBox.SetupForClear(clearLevelModeInfo);
	}

	private void HideLevelSpecificElements()
	{
		_ScoreBox.gameObject.SetActive(false);
		_TargetBox.gameObject.SetActive(false);
	}

	private void UpdateDroppableTargetIndicator()
	{
    }

	private void UpdateTimer()
	{
		// Polled every frame from Update on time-limited levels; the remaining time comes from the
		// controller's model interface.
		_Limiter.SetTimeLeft(SingletonBehaviour<Match3Controller>.Instance.ModelInterface.LevelTimeRemaining);
	}

	public void BoardViewFrameVisuallyBegan()
	{
	}

	public void BoardViewFrameStarted()
	{
	}

	public void OnBoardChangedEvent(BoardChangedEvent boardChangedEvent, Action processedCallback)
	{
		// processedCallback is called here for every board event, including after a
		// TurnCompleteEvent has handed it to the target box.
		if (boardChangedEvent is TurnCompleteEvent)
		{
			ProcessTurnCompleteEvent((TurnCompleteEvent)boardChangedEvent, processedCallback);
		}
		processedCallback();
	}

	public void OnGameChangedEvent(GameChangedEvent gameChangedEvent, Action processedCallback)
	{
		// Boss-mechanics events leave calling processedCallback to the target box; all other game
		// events are acknowledged at once.
		if (gameChangedEvent is BossModeMachanicsBeginning)
		{
			ProcessBossMechanicsBeginning((BossModeMachanicsBeginning)gameChangedEvent, processedCallback);
		}
		else
		{
			processedCallback();
		}
	}

	private void ProcessTurnCompleteEvent(TurnCompleteEvent modelChangedEvent, Action processedCallback)
	{
		_TargetBox.TurnComplete(processedCallback);
	}
}
