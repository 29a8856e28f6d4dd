/*
 * Searches for the best move one turn at a time by trying every candidate. For each new list of
 * possible matches, the current game is cloned once per candidate and a MatchAttempt is queued;
 * the attempts are then played one after another, and the board is restored between them. Model
 * events are recorded into the attempt at the head of the queue and tallied into its statistics.
 * Each finished turn is compared with the best attempt so far by an evaluator for the level mode.
 * When the queue runs out, the best attempt's events go to ModelChangedEventCallback and the game
 * continues from that attempt's resulting state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonTypes;
using Match3;
using Recording;
using UnityEngine;

public class AutomatedPlaybackComponent : IMatch3ControllerComponent
{
	private IList<PossibleMatchInfo> _firstPossibleMatches;

	/// <summary>
	/// The head of the queue is always the attempt that is currently being played;
	/// ModelChangedEventDelegate credits every event to it.
	/// </summary>
	private Queue<MatchAttempt> _queuedMatchAttempts = new Queue<MatchAttempt>();

	/// <summary>
	/// The winner so far. It also becomes the Parent of the attempts queued in the next round,
	/// which lets SaveIfBestPlayback tell a new round apart.
	/// </summary>
	private MatchAttempt _bestMatchAttempt;

	public Action<ModelChangedEvent> ModelChangedEventCallback;

	/// <summary>
	/// True while the active player's id is not 0. In that case only the first possible match is
	/// tried.
	/// </summary>
	private bool _doSwapForPlayer;

	private bool _swapComplete;

	private bool _loggingEnabled = true;

	private ModelInterface _modelInterface;

	public ModelInterface Interface
	{
		get
		{
			return _modelInterface;
		}
		set
		{
			_modelInterface = value;
		}
	}

	public LevelDescription LevelDescription { get; set; }

	public GameView GameView { get; set; }

	public bool LoggingEnabled
	{
		get
		{
			return _loggingEnabled;
		}
		set
		{
			_loggingEnabled = value;
		}
	}

	public void Start(ModelInterface modelInterface, Action<PossibleMatchInfo> StartDelayedSwap)
	{
	}

	public void Stop()
	{
	}

	public void Update(float deltaTime)
	{
		if (_firstPossibleMatches != null)
		{
			if (_doSwapForPlayer)
			{
				// The list is cut down to its first candidate, so for example 5 candidates become
				// a single queued attempt.
				List<PossibleMatchInfo> list = new List<PossibleMatchInfo>();
				list.Add(_firstPossibleMatches[0]);
				_firstPossibleMatches = list;
				if (_doSwapForPlayer)
				{
					InternalLog("Making a move for the AI player");
				}
			}
			// Matches are captured only while the queue is empty, so the head seen by Peek is the
			// first attempt that was just queued.
			CreateNewPlayback(_firstPossibleMatches);
			SetRunningMatchAttempt(_queuedMatchAttempts.Peek());
		}
		// The list is cleared on every frame, so each list starts at most one round.
		_firstPossibleMatches = null;
		if (_swapComplete)
		{
			_swapComplete = false;
			// This must run before StartNextPlayback dequeues the attempt, because
			// SaveIfBestPlayback reads the finished attempt through Peek.
			SaveIfBestPlayback();
			StartNextPlayback();
		}
	}

	public void ModelChangedEventDelegate(ModelChangedEvent modelChangedEvent)
	{
		// Events that arrive while no attempt is queued are not recorded. Every branch below,
		// except the one for spawned gems, calls Peek, which throws InvalidOperationException on
		// an empty Queue.
		if (_queuedMatchAttempts.Count > 0)
		{
			_queuedMatchAttempts.Peek().ModelChangedEvents.Add(modelChangedEvent);
		}
		if (modelChangedEvent is NewPossibleMatchesEvent)
		{
			IList<PossibleMatchInfo> possibleMatches = ((NewPossibleMatchesEvent)modelChangedEvent).PossibleMatches;
			InternalLog("New Possible Matches");
			// Lists that arrive while attempts are still queued are ignored.
			if (_queuedMatchAttempts.Count == 0)
			{
				_firstPossibleMatches = possibleMatches;
				InternalLog("Matches for a new playback");
			}
		}
		else if (modelChangedEvent is ScoreChangedEvent)
		{
			int scoreDelta = ((ScoreChangedEvent)modelChangedEvent).ScoreDelta;
			if (_queuedMatchAttempts.Peek() != null)
			{
				_queuedMatchAttempts.Peek().TotalScore += scoreDelta;
				InternalLog("Delta Score : " + scoreDelta);
			}
		}
		else if (modelChangedEvent is TileTypeChangedEvent)
		{
			TileTypeChangedEvent tileTypeChangedEvent = (TileTypeChangedEvent)modelChangedEvent;
			// Each tile whose original type was clearable with one or two lives counts as one
			// point of damage.
			if (tileTypeChangedEvent.OriginalType == TileType.CLEARABLE_WITH_ONE_LIFE || tileTypeChangedEvent.OriginalType == TileType.CLEARABLE_WITH_TWO_LIVES)
			{
				_queuedMatchAttempts.Peek().DamageDoneToTile++;
				InternalLog("Tile Type Change");
			}
		}
		else if (modelChangedEvent is GemMovedEvent)
		{
			GemMovedEvent gemMovedEvent = (GemMovedEvent)modelChangedEvent;
			if (gemMovedEvent.Type == GemType.DROPPABLE_1 || gemMovedEvent.Type == GemType.DROPPABLE_2 || gemMovedEvent.Type == GemType.DROPPABLE_3)
			{
				// The vertical moves of droppable gems are added up; for example, a move from y 5
				// to y 2 adds -3.
				_queuedMatchAttempts.Peek().DroppableDeltaY += gemMovedEvent.DestinationPosition.y - gemMovedEvent.SourcePosition.y;
				InternalLog("Gem Moved");
			}
		}
		else if (modelChangedEvent is GemRemovedEvent)
		{
			GemRemovedEvent gemRemovedEvent = (GemRemovedEvent)modelChangedEvent;
			if (gemRemovedEvent.RemovedGemInfo.Type == GemType.DIG_TARGET || gemRemovedEvent.RemovedGemInfo.Type == GemType.DIG_VICTORY)
			{
				_queuedMatchAttempts.Peek().NumberOfRemovedTargets++;
				InternalLog("Removed Target");
			}
			if (gemRemovedEvent.RemovedGemInfo.Type == GemType.ROCK)
			{
				_queuedMatchAttempts.Peek().NumberOfRemovedRocks++;
				InternalLog("Removed Rock");
			}
		}
		else if (modelChangedEvent is GemsMatchedEvent)
		{
			GemsMatchedEvent gemsMatchedEvent = (GemsMatchedEvent)modelChangedEvent;
			// The weights are 1, 3 and 9 for small, medium and large, and the first test that
			// holds wins. A match of mixed types adds nothing. Because All returns true on an
			// empty sequence, an empty type list counts as small.
			if (gemsMatchedEvent.GemTypes.All((GemType matchedGem) => matchedGem == GemType.SMALL_SUPER_MERGE))
			{
				_queuedMatchAttempts.Peek().SuperMergeMatchScore++;
			}
			else if (gemsMatchedEvent.GemTypes.All((GemType matchedGem) => matchedGem == GemType.MEDIUM_SUPER_MERGE))
			{
				_queuedMatchAttempts.Peek().SuperMergeMatchScore += 3;
			}
			else if (gemsMatchedEvent.GemTypes.All((GemType matchedGem) => matchedGem == GemType.LARGE_SUPER_MERGE))
			{
				_queuedMatchAttempts.Peek().SuperMergeMatchScore += 9;
			}
		}
		else if (modelChangedEvent is GemSpawnedEvent)
		{
			if (_queuedMatchAttempts.Count <= 0)
			{
				return;
			}
			GemSpawnedEvent gemSpawnedEvent = (GemSpawnedEvent)modelChangedEvent;
			if (gemSpawnedEvent.SpawnedGem.Type == GemType.SMALL_SUPER_MERGE || gemSpawnedEvent.SpawnedGem.Type == GemType.MEDIUM_SUPER_MERGE || gemSpawnedEvent.SpawnedGem.Type == GemType.LARGE_SUPER_MERGE)
			{
				_queuedMatchAttempts.Peek().NumberOfSuperMergeGemsSpawned++;
			}
		}
		else if (modelChangedEvent is GameEndedEvent)
		{
			GameEndedEvent gameEndedEvent = (GameEndedEvent)modelChangedEvent;
			if (!Match3Controller.IsAIPlayer(gameEndedEvent.WinningPlayer))
			{
				InternalLog("Player Won");
				_queuedMatchAttempts.Peek().WonGame = true;
			}
		}
		else if (modelChangedEvent is TurnCompleteEvent)
		{
			InternalLog("Swap complete");
			_swapComplete = true;
		}
		else if (modelChangedEvent is ActivePlayerChangedEvent)
		{
			InternalLog("Active Player Changed");
			_doSwapForPlayer = ((ActivePlayerChangedEvent)modelChangedEvent).NewActivePlayer.PlayerId != 0;
		}
	}

	public void ModelChangedEventViewed(ModelChangedEvent modelChangedEvent)
	{
	}

	/// <summary>
	/// Every candidate gets its own clone of the current state, taken before any swap is made, so
	/// all attempts in a round start from the same board. Parent is the best attempt if there is
	/// one, otherwise the current head of the queue, otherwise null.
	/// </summary>
	private void CreateNewPlayback(IList<PossibleMatchInfo> possibleMatches)
	{
		MatchAttempt identity = null;
		if (_bestMatchAttempt != null)
		{
			identity = _bestMatchAttempt;
		}
		else
		{
			identity = ((_queuedMatchAttempts.Count != 0) ? _queuedMatchAttempts.Peek() : null);
		}
		foreach (PossibleMatchInfo possibleMatch in possibleMatches)
		{
			Vector2Int offsetFromDirection = BoardUtils.GetOffsetFromDirection(possibleMatch.Direction);
			Vector2Int position = possibleMatch.MoveableGem.Position;
			Vector2Int matchDestination = position + offsetFromDirection;
			InternalLog("Cloning Game State");
			Game clonedGameState = _modelInterface.GetClonedGameState();
			MatchAttempt item = new MatchAttempt
			{
				ModelChangedEvents = new List<ModelChangedEvent>(),
				OriginalGame = clonedGameState,
				MatchPosition = position,
				MatchDestination = matchDestination,
				Parent = identity
			};
			_queuedMatchAttempts.Enqueue(item);
		}
	}

	private void SetRunningMatchAttempt(MatchAttempt runningMatchAttempt)
	{
		InternalLog(string.Format("Swap from: ({0}) to: ({1})", runningMatchAttempt.MatchPosition, runningMatchAttempt.MatchDestination));
		_modelInterface.SwapGem(runningMatchAttempt.MatchPosition, runningMatchAttempt.MatchDestination);
	}

	private void SaveIfBestPlayback()
	{
		// The first attempt that finishes becomes the best without any comparison. So does the
		// first attempt of each new round, whose Parent is the previous best. After that, an
		// evaluator picks between the current best and the finished attempt.
		if (_bestMatchAttempt == null || _bestMatchAttempt == _queuedMatchAttempts.Peek().Parent)
		{
			_bestMatchAttempt = _queuedMatchAttempts.Peek();
			_bestMatchAttempt.Resultantgame = _modelInterface.GetClonedGameState();
			return;
		}
		MatchAttempt comparedMatchAttempt = null;
		switch (LevelDescription.LevelMode)
		{
		case LevelDescription.LevelModeType.Score:
			comparedMatchAttempt = ScoreLevelEvaluator.Compare(_bestMatchAttempt, _queuedMatchAttempts.Peek());
			break;
		case LevelDescription.LevelModeType.Clear:
			comparedMatchAttempt = ClearLevelEvaluator.Compare(_bestMatchAttempt, _queuedMatchAttempts.Peek());
			break;
		case LevelDescription.LevelModeType.Drop:
			comparedMatchAttempt = DropLevelEvaluator.Compare(_bestMatchAttempt, _queuedMatchAttempts.Peek());
			break;
		case LevelDescription.LevelModeType.SuperMerge:
			comparedMatchAttempt = SuperMergeLevelEvaluator.Compare(_bestMatchAttempt, _queuedMatchAttempts.Peek());
			break;
		case LevelDescription.LevelModeType.Dig:
			comparedMatchAttempt = DigLevelEvaluator.Compare(_bestMatchAttempt, _queuedMatchAttempts.Peek());
			break;
		default:
			comparedMatchAttempt = ScoreLevelEvaluator.Compare(_bestMatchAttempt, _queuedMatchAttempts.Peek());
			break;
		}
		// The evaluator returns one of its two arguments. When the new attempt wins, the board as
		// it stands after its turn is cloned as its result.
		if (comparedMatchAttempt != _bestMatchAttempt)
		{
			_bestMatchAttempt = comparedMatchAttempt;
			_bestMatchAttempt.Resultantgame = _modelInterface.GetClonedGameState();
		}
	}

	private void StartNextPlayback()
	{
		// The finished attempt is removed here, which makes the next candidate the head.
		MatchAttempt matchAttempt = _queuedMatchAttempts.Dequeue();
		if (_queuedMatchAttempts.Count != 0)
		{
			InternalLog("Restoring to old Game");
			// Restores the board saved by the attempt just finished, then runs the next one in the
			// queue.
			RestoreToGame(matchAttempt.OriginalGame);
			SetRunningMatchAttempt(_queuedMatchAttempts.Peek());
			return;
		}
		// Once every attempt in the round has run, the best attempt's recorded events are replayed
		// in order, and then the board is set to its result. A NewPossibleMatchesEvent that
		// arrives with the queue empty starts the next round.
		if (ModelChangedEventCallback != null)
		{
			foreach (ModelChangedEvent modelChangedEvent in _bestMatchAttempt.ModelChangedEvents)
			{
				ModelChangedEventCallback(modelChangedEvent);
			}
		}
		InternalLog("Starting again, with our Best Match");
		RestoreToGame(_bestMatchAttempt.Resultantgame);
	}

	private void RestoreToGame(Game game)
	{
		_modelInterface.RestoreGameState(game);
	}

	/// <summary>
	/// This needs at least one finished attempt; before that, _bestMatchAttempt is null.
	/// </summary>
	public RecordingData GetBestMatchRecordingData()
	{
		return _bestMatchAttempt.Resultantgame.GameRecording.RecordedData;
	}

	private void InternalLog(string MessageBox)
	{
		if (LoggingEnabled)
		{
			Debug.Log(MessageBox);
		}
	}

	/// <summary>
	/// Boost selection is opened here but not confirmed; BoostSelectionComplete runs only when the
	/// selection UI calls it back.
	/// </summary>
	public void BoardIntroComplete()
	{
		SingletonBehaviour<GameVisuals>.Instance._GameHUD.ShowBackgroundFader();
		BoostSelectionUI.SetupAndOpen(LevelDescription, BoostSelectionComplete);
	}

	private void BoostSelectionComplete()
	{
		SingletonBehaviour<GameVisuals>.Instance._GameHUD.HideBackgroundFader();
		SingletonBehaviour<BoostManager>.Instance.ApplyBoostLevelModifiers();
		GameView.BoostsSelected();
		SingletonBehaviour<GameTouchManager>.Instance.StartHandlingTouches();
	}

	public void LevelComplete()
	{
	}

	public bool ShouldPostLeaderboard()
	{
		return false;
	}

	public bool ShouldPostRecording()
	{
		return false;
	}
}
