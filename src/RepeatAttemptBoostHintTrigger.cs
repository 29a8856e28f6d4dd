/*
 * Tries the hint on any viewed model event while the player data reports that the current level
 * has been repeated at least the hint's NumberOfRepeatAttempts times.
 */
using Match3;
using Opencoding.Console;

public class RepeatAttemptBoostHintTrigger : BoostHintTrigger
{
    private int _numberOfRepeatAttempts;
    
    public RepeatAttemptBoostHintTrigger(BoostHint boostHint, BoostHintHUDUI boostHintHudui) : base(boostHint, boostHintHudui)
    {
        _numberOfRepeatAttempts = boostHint.NumberOfRepeatAttempts;
    }

    public override void OnModelChangedEventViewed(ModelChangedEvent modelChangedEvent)
    {
        if (SingletonBehaviour<PlayerData>.Instance.TimesRepeatingCurrentLevel >= _numberOfRepeatAttempts)
        {
            TryShowHint();
        }
    }
}
