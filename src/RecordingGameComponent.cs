/*
 * Replays a recorded match-3 session by feeding its stored actions into the model one at a time.
 * Either constructor loads the recording's level, seed and action list, and Start supplies the
 * model interface. ModelChangedEventDelegate watches model events and arms a flag when the board
 * is ready for another action. Update then applies the next action, optionally after its recorded
 * delay, and advances CurrentTurn. Once the turn count reaches the number of actions, Update emits
 * a finished event once and drops the forwarding callback. BoardIntroComplete replays the
 * recording's pre-game boosts before play starts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

using Match3;
using CommonTypes;

using Recording;

public class RecordingGameComponent : IMatch3ControllerComponent
{
	/// <summary>
	/// The same list as _recordedData.ActionDescriptions, indexed by CurrentTurn.
	/// </summary>
	List<ActionDescription> _actionDescriptions;

	private RecordingData _recordedData;

	private Match3.ModelInterface _modelInterface;

	/// <summary>
	/// Set by ModelChangedEventDelegate when the model reaches a point where the next action may
	/// run. Cleared after an action is applied or when playback finishes.
	/// </summary>
	bool shouldDoNextSwap = false;
	/// <summary>
	/// Accumulates every frame and is reset only when an action is applied, so it measures time
	/// since the previous action, not since the flag was armed.
	/// </summary>
	float timeSinceLastSwap = 0f;

	public bool ShouldSimulateSwapTime{ get; set; }

	public int CurrentTurn{ get; private set; }

	public Match3.GameView GameView{ get; set; }

	public LevelDescription LevelDescription{ get; set; }

	/// <summary>
	/// Only this constructor sets ShouldSimulateSwapTime explicitly. The data constructor leaves
	/// the auto-property at its default of false.
	/// </summary>
	public RecordingGameComponent(string recordingToPlayBack)
	{
		RecordingParser recordingParser = new RecordingParser();
		Init(recordingParser.ParseRecording(recordingToPlayBack));

		ShouldSimulateSwapTime = false;
	}

	public RecordingGameComponent(RecordingData data)
	{
		Init(data);
	}

	private bool ShouldSendRecordingFinished
	{
		get
		{
			// With an empty action list this is already true on the first Update, so playback
			// finishes immediately.
			return (!_hasSentRecordingFinished) && (CurrentTurn >= _actionDescriptions.Count);
		}
	}

	private bool _hasSentRecordingFinished = false;

	public RecordingData RecordedData
	{
		get
		{
			return _recordedData;
		}
	}

	private void Init(RecordingData data)
	{
		_recordedData = data;
		_actionDescriptions = _recordedData.ActionDescriptions;

		LevelDescription = (LevelDescription)LevelDescriptionUtils.ConstructCorrectLevelDescription(_recordedData.LevelName);
	}

	public int GetSeed()
	{
		return _recordedData.LevelSeed;
	}

	/// <summary>
	/// StartDelayedSwap is ignored. The model interface must be set here before Update or DoAction
	/// run, since both dereference it.
	/// </summary>
	public void Start(Match3.ModelInterface modelInterface, Action<Match3.PossibleMatchInfo> StartDelayedSwap)
	{
		_modelInterface = modelInterface;
	}

	public void Stop()
	{
		// do nothing
	}

	public void LevelComplete()
	{
		// do nothing
	}

	public void Update(float deltaTime)
	{
		timeSinceLastSwap += deltaTime;

		// This check runs before the swap block. After the last action increments CurrentTurn, the
		// finished event is therefore sent on the following Update.
		if (ShouldSendRecordingFinished)
		{
			_hasSentRecordingFinished = true;
			shouldDoNextSwap = false;
			// End the frame so that we don't try playing back the next recording or anything else on the same frame
			_modelInterface.EventHub.EmitEventAndEndFrame(new Match3.FinishedRecordingPlaybackEvent(), 2);

			// Shouldn't be getting any more events since we're finished playing back the recording
			ModelChangedEventCallback = null;
		}

		if (shouldDoNextSwap)
		{
			if (CurrentTurn >= _actionDescriptions.Count)
			{
				return;
			}

			bool shouldApplyNextAction = false;
			// Recorded timing is honoured only for recordings with Version > 0 when simulation is
			// on. Example: the next action's Time is 1.5 and frames last 0.5s since the last
			// action. The totals go 0.5, 1.0, 1.5, so the action is applied on the third Update,
			// if the flag is armed by then.
			if (_recordedData.Version > 0 && ShouldSimulateSwapTime)
			{
				if (timeSinceLastSwap >= _actionDescriptions[CurrentTurn].AttemptedAction.Time)
				{
					shouldApplyNextAction = true;
				}
			}
			else
			{
				shouldApplyNextAction = true;
			}

			if (shouldApplyNextAction)
			{
				DoAction();

				shouldDoNextSwap = false;

				timeSinceLastSwap = 0f;
			}
		}
	}

	public void ModelChangedEventDelegate(Match3.ModelChangedEvent modelChangedEvent)
	{
		// Captured up front so an extra-turns award after the final action does not re-arm the
		// swap flag.
		bool recordingFinished = CurrentTurn >= _actionDescriptions.Count;

		// Reshuffles that are initiated by the player need to be handled
		bool playerInitiatedReshuffling = false;
		if (modelChangedEvent is Match3.BoardReshuffledEvent)
		{
			Match3.BoardReshuffledEvent brEvent = (Match3.BoardReshuffledEvent)modelChangedEvent;
			if (brEvent.ShuffleReason == Match3.BoardReshuffledEvent.ReasonForReshuffle.SHUFFLE_BOOST)
			{
				playerInitiatedReshuffling = true;
			}
		}

		bool isHammerEvent = modelChangedEvent is Match3.HammerBoostUsedEvent;
		bool isTeleportEvent = modelChangedEvent is Match3.TeleportBoostUsedEvent;
		bool isLockTileEvent = modelChangedEvent is Match3.LockTileBoostUsedEvent;
		bool isShieldEvent = modelChangedEvent is Match3.ApplyShieldBoostEvent;

		// If this is a moshl respawn, we want to continue
		bool isTypeOfRespawn = false;
		if (modelChangedEvent is Match3.GemReplacedEvent)
		{
			Match3.GemReplacedEvent gemReplacedEvent = (Match3.GemReplacedEvent)modelChangedEvent;
			if (gemReplacedEvent.Cause == Match3.GemReplacedEvent.CauseOfReplacement.MoshlingRespawn)
			{
				isTypeOfRespawn = true;
			}
		}
		if (modelChangedEvent is Match3.GemSpawnedEvent)
		{
			Match3.GemSpawnedEvent gemSpawnedEvent = (Match3.GemSpawnedEvent)modelChangedEvent;
			if (gemSpawnedEvent.CauseOfGemSpawn == Match3.GemSpawnedEvent.CauseOfSpawn.SpecialSpawn)
			{
				if (gemSpawnedEvent.SpawnedGem.Type == Match3.GemType.HOME_TARGET ||
	                gemSpawnedEvent.SpawnedGem.Type == Match3.GemType.DIG_TARGET ||
	                gemSpawnedEvent.SpawnedGem.Type == Match3.GemType.DIG_VICTORY)
				{
					isTypeOfRespawn = true;
				}
			}
		}

		bool isExtraTurnsAwardedEvent = modelChangedEvent is Match3.ExtraTurnsAwardedEvent;
		// Any of these events means the board has settled and the next recorded action may be
		// applied. The action itself waits for Update.
		if (modelChangedEvent is Match3.InitialResolveBoardCompleteEvent ||
			modelChangedEvent is Match3.SwapCompleteEvent ||
			playerInitiatedReshuffling ||
			isHammerEvent ||
			isTeleportEvent ||
			isLockTileEvent ||
			isShieldEvent ||
			isTypeOfRespawn ||
			(isExtraTurnsAwardedEvent && !recordingFinished))
		{
			shouldDoNextSwap = true;
		}

		// Forward the ModelChangedEvent so the test controller can retrieve model changes like game time
		if (ModelChangedEventCallback != null)
		{
			// Forwarding happens after arming, for every event. After playback finishes, the
			// callback is null and nothing is forwarded.
			ModelChangedEventCallback(modelChangedEvent);
		}
	}

	/// <summary>
	/// Dispatches the current action by its runtime type. Boost actions are matched by comparing
	/// the stored string with the boost type's ToString, which is its full type name. CurrentTurn
	/// advances even when no branch matches, so unknown actions are skipped rather than retried.
	/// </summary>
	void DoAction()
	{
		if (CurrentTurn < _actionDescriptions.Count)
		{
			ActionBase action = _actionDescriptions[CurrentTurn].AttemptedAction;

			if (action is MovementAction)
			{
				_modelInterface.SwapGem(new Vector2Int(_actionDescriptions[CurrentTurn].AttemptedAction.FromX,
					_actionDescriptions[CurrentTurn].AttemptedAction.FromY),
					new Vector2Int(_actionDescriptions[CurrentTurn].AttemptedAction.ToX,
					_actionDescriptions[CurrentTurn].AttemptedAction.ToY));
			}
			else if (action is BoostAction)
			{
				BoostAction boostAction = (BoostAction)action;
				if (boostAction.BoostType == typeof(Match3.HammerBoost).ToString())
				{
					// The hammer is always used with a count of 1, while the lock-tile boost uses
					// the recorded Count.
					_modelInterface.UseHammerBoost(new Vector2Int(boostAction.FromX, boostAction.FromY), 1);
				}
				else if (boostAction.BoostType == typeof(Match3.TeleportBoost).ToString())
				{
					Vector2Int fromPosition = new Vector2Int(_actionDescriptions[CurrentTurn].AttemptedAction.FromX,
						_actionDescriptions[CurrentTurn].AttemptedAction.FromY);

					Vector2Int secondPosition = new Vector2Int(_actionDescriptions[CurrentTurn].AttemptedAction.ToX,
						_actionDescriptions[CurrentTurn].AttemptedAction.ToY);

					_modelInterface.TeleportGems(fromPosition, secondPosition);
				}
				else if (boostAction.BoostType == typeof(Match3.ReshuffleBoost).ToString())
				{
					_modelInterface.ReshuffleBoard();
				}
				else if (boostAction.BoostType == typeof(Match3.LockTileBoost).ToString())
				{
					_modelInterface.LockTile(new Vector2Int(boostAction.FromX, boostAction.FromY), boostAction.Count);
				}
			}
			else if (action is DeglumpAction)
			{
				_modelInterface.DeglumpMoshling();
				// The deglump, desludge and extra-turns branches also close the GameFailedPopup
				// window. The boost, movement and shield branches do not.
				UIWindow<GameFailedPopup>.CloseUIWindow();
			}
			else if (action is DesludgeMoshlingAction)
			{
				_modelInterface.DesludgeMoshling();
				UIWindow<GameFailedPopup>.CloseUIWindow();
			}
			else if (action is DesludgeJellybenoAction)
			{
				_modelInterface.DesludgeJellybeno();
				UIWindow<GameFailedPopup>.CloseUIWindow();
			}
			else if (action is DesludgeDroppableAction)
			{
				_modelInterface.DesludgeDroppable();
				UIWindow<GameFailedPopup>.CloseUIWindow();
			}
			else if (action is ExtraTurnsAction)
			{
				ExtraTurnsAction extraTurnsAction = (ExtraTurnsAction)action;
				_modelInterface.AwardExtraTurns(extraTurnsAction.ExtraTurns);
				UIWindow<GameFailedPopup>.CloseUIWindow();
			}
			else if (action is ShieldAction)
			{
				ShieldAction shieldAction = (ShieldAction)action;
				_modelInterface.ActivateShield(shieldAction.ShieldDeflects);
			}

			CurrentTurn++;
		}
	}

	public Action<Match3.ModelChangedEvent> ModelChangedEventCallback;

	public void ModelChangedEventViewed(Match3.ModelChangedEvent modelChangedEvent)
	{
		// do nothing
	}

	/// <summary>
	/// Opens boost selection with BoostSelectionComplete as its callback. It then pre-applies the
	/// recorded boosts and presses play programmatically, so no player input is needed. Each boost
	/// is used once whenever its recorded amount is positive, whatever the amount.
	/// </summary>
	public void BoardIntroComplete()
	{
		SingletonBehaviour<GameVisuals>.Instance._GameHUD.ShowBackgroundFader();

		BoostSelectionUI.SetupAndOpen(LevelDescription, BoostSelectionComplete);

		if (_recordedData.ExtraMoves > 0)
		{
			SingletonBehaviour<Match3.BoostManager>.Instance.UseBoostPreGame(Match3.BoostButton.GetActivationBoostType(Match3.BoostType.EXTRA_TURNS, Match3.BoostButton.BoostUsage.PreGame), Match3.BoostManager.BoostSource.game);
		}

		if (_recordedData.ExtraSuperGems > 0)
		{
			SingletonBehaviour<Match3.BoostManager>.Instance.UseBoostPreGame(Match3.BoostButton.GetActivationBoostType(Match3.BoostType.SUPER_BOOST, Match3.BoostButton.BoostUsage.PreGame), Match3.BoostManager.BoostSource.game);
		}

		if (_recordedData.ExtraTime > 0f)
		{
			SingletonBehaviour<Match3.BoostManager>.Instance.UseBoostPreGame(Match3.BoostButton.GetActivationBoostType(Match3.BoostType.EXTRA_TIME, Match3.BoostButton.BoostUsage.PreGame), Match3.BoostManager.BoostSource.game);
		}

		SingletonBehaviour<BoostSelectionUI>.Instance.ExternalPlayButtonPressed();

		SingletonBehaviour<GameTouchManager>.Instance.StartHandlingTouches();
	}

	/// <summary>
	/// Runs when boost selection finishes. It hides the fader, applies the boost level modifiers
	/// and then notifies GameView, which must be set beforehand.
	/// </summary>
	void BoostSelectionComplete()
	{
		SingletonBehaviour<GameVisuals>.Instance._GameHUD.HideBackgroundFader();

		SingletonBehaviour<Match3.BoostManager>.Instance.ApplyBoostLevelModifiers();

		GameView.BoostsSelected();
	}

	/// <summary>
	/// Playback never posts leaderboard results or a new recording of itself.
	/// </summary>
	public bool ShouldPostLeaderboard()
	{
		return false;
	}

	public bool ShouldPostRecording()
	{
		return false;
	}
}
