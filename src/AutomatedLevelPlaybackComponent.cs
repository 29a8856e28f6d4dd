/*
 * Plays a level automatically by swapping the first possible match the model reports. It swaps
 * only when the board is ready, the previous turn has finished and the game has not ended. When
 * the board intro ends, boost selection is opened and its play button is pressed at once; moves
 * may start only after the boosts have been applied. ModelChangedEventViewed keeps the flags and
 * the current match list up to date, and throws on a failed reshuffle or a bad swap. Update steps
 * the model and the board view each frame, then checks whether to make the next swap.
 */
using System;
using System.Collections.Generic;
using CommonTypes;
using Match3;
using Recording;
using UnityEngine;

public class AutomatedLevelPlaybackComponent : IMatch3ControllerComponent
{
	private ModelInterface _modelInterface;

	private IList<PossibleMatchInfo> _possibleMatches;

	private bool _hasBoardInitialised;

	private bool _hasPreviousSwapFinished;

	private bool _hasGameCompleted;

	/// <summary>
	/// Cleared whenever the active player is an AI player, so no swap is made on the AI's turn.
	/// </summary>
	private bool _doSwapForPlayer = true;

	public GameView GameView { get; set; }

	public LevelDescription LevelDescription { get; set; }

	public Action LevelCompleteAction { get; set; }

	/// <summary>
	/// Returns the fixed seed 1, so every run starts from the same random sequence.
	/// </summary>
	public int GetSeed()
	{
		return 1;
	}

	public void Start(ModelInterface modelInterface, Action<PossibleMatchInfo> StartDelayedSwap)
	{
		if (modelInterface != null)
		{
			_modelInterface = modelInterface;
		}
		_possibleMatches = null;
		SingletonBehaviour<TutorialManager>.Instance.SkipAllTutorial = true;
	}

	public void BoardIntroComplete()
	{
		SingletonBehaviour<GameVisuals>.Instance._GameHUD.ShowBackgroundFader();
		BoostSelectionUI.SetupAndOpen(LevelDescription, BoostSelectionComplete);
		SingletonBehaviour<BoostSelectionUI>.Instance.ExternalPlayButtonPressed();
	}

	private void BoostSelectionComplete()
	{
		SingletonBehaviour<GameVisuals>.Instance._GameHUD.HideBackgroundFader();
		SingletonBehaviour<BoostManager>.Instance.ApplyBoostLevelModifiers();
		GameView.BoostsSelected();
		// Until this is set, CheckPossibleMoves makes no swap, even if possible matches have
		// already arrived.
		_hasBoardInitialised = true;
		SingletonBehaviour<GameTouchManager>.Instance.StartHandlingTouches();
	}

	public void Stop()
	{
	}

	public void Update(float deltaTime)
	{
		_modelInterface.Update(Time.deltaTime);
		GameView.BoardView.Update();
		CheckPossibleMoves();
	}

	public void ModelChangedEventDelegate(ModelChangedEvent modelChangedEvent)
	{
	}

	public void ModelChangedEventViewed(ModelChangedEvent modelChangedEvent)
	{
		if (modelChangedEvent is GameEndedEvent)
		{
			_hasGameCompleted = true;
		}
		if (modelChangedEvent is BoardReshuffleFailedEvent)
		{
			throw new InvalidOperationException("Board Reshuffle Failed: " + ((BoardReshuffleFailedEvent)modelChangedEvent).BoardState);
		}
		if (modelChangedEvent is NewPossibleMatchesEvent)
		{
			_possibleMatches = ((NewPossibleMatchesEvent)modelChangedEvent).PossibleMatches;
		}
		if (modelChangedEvent is ActivePlayerChangedEvent)
		{
			_doSwapForPlayer = !Match3Controller.IsAIPlayer(((ActivePlayerChangedEvent)modelChangedEvent).NewActivePlayer);
		}
		// Both the first board and each finished turn allow the next swap, which
		// CheckPossibleMoves then makes.
		if (modelChangedEvent is BoardInitializedEvent || modelChangedEvent is TurnCompleteEvent)
		{
			_hasPreviousSwapFinished = true;
		}
		if (modelChangedEvent is GemSwapEvent)
		{
			CheckGemSwapType((GemSwapEvent)modelChangedEvent);
		}
	}

	private void CheckGemSwapType(GemSwapEvent gemSwapEvent)
	{
		if (gemSwapEvent.SwapType == GemSwapEvent.GemSwapType.INVALID_SWAP)
		{
			throw new InvalidOperationException("Tried to perform an invalid gem swap:" + gemSwapEvent.MainGemInfo);
		}
		if (gemSwapEvent.SwapType == GemSwapEvent.GemSwapType.NON_MATCH_SWAP)
		{
			throw new InvalidOperationException("Tried to perform an non-match gem swap:" + gemSwapEvent.MainGemInfo);
		}
	}

	public void LevelComplete()
	{
		LevelCompleteAction();
	}

	private void CheckPossibleMoves()
	{
		if (!_doSwapForPlayer || !_hasBoardInitialised || _hasGameCompleted)
		{
			return;
		}
		// Two things are needed here: a finished turn and a match list that has not yet been used.
		// The list is set to null after each swap, so the next swap waits for a fresh
		// NewPossibleMatchesEvent.
		if (_hasPreviousSwapFinished && _possibleMatches != null)
		{
			SingletonBehaviour<DebugOutputServer>.Instance.SendPing();
			// If the list is empty, no swap is made and the list is kept, so the ping is sent
			// again on every frame until a new list replaces it.
			if (_possibleMatches.Count > 0)
			{
				Swap(_possibleMatches[0].MoveableGem.Position, _possibleMatches[0].Direction);
				_doSwapForPlayer = true;
				_hasPreviousSwapFinished = false;
				_possibleMatches = null;
			}
		}
	}

	/// <summary>
	/// The target cell is the gem's position plus the unit offset for the direction; for example,
	/// (3,4) with an offset of (1,0) gives (4,4). The swap goes through Match3Controller's model
	/// interface and is skipped while that interface is null.
	/// </summary>
	private void Swap(Vector2Int position, Direction direction)
	{
		Vector2Int offsetFromDirection = BoardUtils.GetOffsetFromDirection(direction);
		Vector2Int gemToLocation = position + offsetFromDirection;
		if (SingletonBehaviour<Match3Controller>.Instance.ModelInterface != null)
		{
			SingletonBehaviour<Match3Controller>.Instance.ModelInterface.SwapGem(position, gemToLocation);
		}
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
