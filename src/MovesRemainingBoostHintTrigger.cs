/*
 * Counts moves down from the level's limiter value on each completed turn. Once the count is at or
 * below the hint's TurnsThresholdValue, it tries the hint, in any level mode.
 */
using Match3;
using Opencoding.Console;

public class MovesRemainingBoostHintTrigger : BoostHintTrigger
{
    private int _turnsRemaining;

    private int _movesRemainingThreshold = 5;

    public MovesRemainingBoostHintTrigger(BoostHint boostHint, BoostHintHUDUI boostHUDUI, int startingTurns) : base(boostHint, boostHUDUI)
	{
	    _movesRemainingThreshold = boostHint.TurnsThresholdValue;
	    _turnsRemaining = startingTurns;
    }
    
    public override void OnModelChangedEventViewed(ModelChangedEvent modelChangedEvent)
    {
        if (modelChangedEvent is TurnCompleteEvent)
        {
            ProcessTurnCompleteEvent();
        }
    }

    private void ProcessTurnCompleteEvent()
    {
        _turnsRemaining--;

        // Clamped at zero. For example, a start of 3 with a threshold of 5 already tries on the
        // first turn.
        if (_turnsRemaining < 0) _turnsRemaining = 0;

        if (_turnsRemaining <= _movesRemainingThreshold)
        {
            TryShowHint();
        }
    }
}
