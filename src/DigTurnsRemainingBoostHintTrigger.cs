/*
 * Counts turns down from the level's limiter value. Once no dig targets remain and the count is at
 * or below the threshold, it tries the hint on each completed turn. The target count comes from
 * Dig level mode change events.
 */
using Match3;
using Opencoding.Console;

public class DigTurnsRemainingBoostHintTrigger : BoostHintTrigger
{
    /// <summary>
    /// Set only by this initializer; the constructor does not read the hint's TurnsThresholdValue.
    /// </summary>
    [InspectorValue("_turnsRemainingThreshold", "The number of turns below which the hint will show")]
    private int _turnsRemainingThreshold = 5;
    
    private int _turnsRemaining;
    /// <summary>
    /// Stays 0 until the first Dig mode event, and 0 already satisfies the targets check.
    /// </summary>
    private int _digTargetsRemaining;

    public DigTurnsRemainingBoostHintTrigger(BoostHint boostHint, BoostHintHUDUI boostHintHudui, int startingTurns) : base(boostHint, boostHintHudui)
	{
	    _turnsRemaining = startingTurns;
    }
    
    public override void OnModelChangedEventViewed(ModelChangedEvent modelChangedEvent)
    {
        if (modelChangedEvent is LevelModeChangedEvent)
        {
            ProcessLevelModeChangedEvent(modelChangedEvent as LevelModeChangedEvent);
        }

        if (modelChangedEvent is TurnCompleteEvent)
        {
            ProcessTurnCompleteEvent();
        }
    }

    private void ProcessLevelModeChangedEvent(LevelModeChangedEvent levelModeChangedEvent)
    {
        if (levelModeChangedEvent.LevelModeType != LevelDescription.LevelModeType.Dig) return;

        DigLevelModeInfo digLevelModeInfo = (DigLevelModeInfo) levelModeChangedEvent.LevelModeInfo;

        _digTargetsRemaining = digLevelModeInfo.JellybenosRemaining;
    }

    private void ProcessTurnCompleteEvent()
    {
        // Not clamped, so it can go below zero and still meet the threshold. For example, starting
        // at 20 with a threshold of 5, the hint becomes eligible on the 15th turn.
        _turnsRemaining--;

        if (_digTargetsRemaining == 0 && _turnsRemaining <= _turnsRemainingThreshold)
        {
            TryShowHint();
        }
    }
}
