/*
 * Tries the hint on each completed turn once more turns than the threshold have passed, provided
 * the Moshling has moved no more than the target count and is not blocked. Swaps of the home
 * target gem count as Moshling moves, and Home mode change events set the blocked flag.
 */
using Match3;

public class MoshlingNotProgressedBoostHintTrigger : BoostHintTrigger
{
    private int _turnsElapsed;
    private int _moshlingMoves;
    private int _thresholdTurns;
    private int _targetMoshlingProgress;
    private bool _isBlocked;
    
    public MoshlingNotProgressedBoostHintTrigger(BoostHint boostHint, BoostHintHUDUI boostHintHudui) : base(boostHint, boostHintHudui)
    {
        _thresholdTurns = boostHint.TurnsThresholdValue;
        _targetMoshlingProgress = boostHint.TargetMoshlingProgress;
    }

    public override void OnModelChangedEventViewed(ModelChangedEvent modelChangedEvent)
    {
        if (modelChangedEvent is GemSwapEvent)
        {
            ProcessGemSwapEvent(modelChangedEvent as GemSwapEvent);
        }

        if (modelChangedEvent is TurnCompleteEvent)
        {
            ProcessTurnCompleteEvent();
        }

        // Handled last for each event; this return only ends the method for non-Home modes.
        if (modelChangedEvent is LevelModeChangedEvent)
        {
            LevelModeChangedEvent levelModeChangedEvent = modelChangedEvent as LevelModeChangedEvent;
            
            if (levelModeChangedEvent.LevelModeType != LevelDescription.LevelModeType.Home) return;

            HomeLevelModeInfo homeLevelModeInfo = (HomeLevelModeInfo) levelModeChangedEvent.LevelModeInfo;

            // Blocked means the mode info reports a blocking gem. The value holds until the next
            // Home mode event.
            _isBlocked = homeLevelModeInfo.BlockingGemInfo != null;
        }
    }

    private void ProcessGemSwapEvent(GemSwapEvent gemSwapEvent)
    {
        if (gemSwapEvent.MainGemInfo.Type == GemType.HOME_TARGET)
        {
            _moshlingMoves++;
        }
    }

    private void ProcessTurnCompleteEvent()
    {
        _turnsElapsed++;
        
        CheckForShowRequirement();
    }

    private void CheckForShowRequirement()
    {
        // For example, with a threshold of 5 and a target of 10, the hint is tried on the 6th
        // completed turn if there have been 3 Moshling swaps and no block. It is tried again on
        // each later turn until it is shown.
        if (!_isBlocked && _turnsElapsed > _thresholdTurns && _moshlingMoves <= _targetMoshlingProgress)
        {
            TryShowHint();
        }
    }
}
