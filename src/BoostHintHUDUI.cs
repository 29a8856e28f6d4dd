/*
 * Shows boost hints during a level and owns the triggers that decide when to show them. Setup must
 * run first: it loads the hints once, keeps those listed for the level and builds one trigger per
 * hint from its trigger type and the level mode. Each model event viewed after that goes to the
 * triggers in list order, and they call back into ShowHint. ShowHint sets the bubble text and one
 * highlight. A coroutine then hides the bubble and clears the showing flag after the hint's
 * duration.
 */
using System.Collections;
using System.Collections.Generic;
using Match3;
using UnityEngine;

public class BoostHintHUDUI : MonoBehaviour
{
    [SerializeField]
    private UILabel _HintText;
    
    [SerializeField]
    private GameObject _speechBubbleParent;

    private List<BoostHintTrigger> _boostHintTriggers;
    /// <summary>
    /// True from a successful ShowHint until HideHint runs; while it is set, incoming events reach
    /// no trigger, so their turn counters do not advance for those events.
    /// </summary>
    private bool _showingHint;
    private LevelDescription _levelDescription;

    /// <summary>
    /// Starts with the bubble hidden and the flag clear, so the bubble only appears through
    /// ShowHint.
    /// </summary>
    private void Awake()
    {
        HideHint();
    }
    
    /// Used to keep track of the board state, and trigger hints.
    public void OnModelChangedEventViewed(ModelChangedEvent modelChangedEvent)
    {
        // Events that arrive before Setup are ignored.
        if(_boostHintTriggers == null) return;

        foreach(BoostHintTrigger boostHintTrigger in _boostHintTriggers)
        {
            // Checked before each trigger, so once one trigger shows a hint, the later triggers in
            // the list do not receive this event.
            if (_showingHint) break;
            boostHintTrigger.OnModelChangedEventViewed(modelChangedEvent);
        }
    }

    /// Call when a mode is loaded, to set up which triggers are needed
    public void Setup(LevelDescription levelDescription)
    {
        // A new list on each call, so calling Setup again drops the previous level's triggers.
        _boostHintTriggers = new List<BoostHintTrigger>();
        _levelDescription = levelDescription;

        // The loader fills its cache only on the first call, so later levels only filter the
        // cached hints.
        BoostHintLoader.LoadBoostHints();
        List<BoostHint> hints = BoostHintLoader.GetBoostHintsForLevel(levelDescription.UniqueLevelName);

        foreach(BoostHint hint in hints)
        {
            SetupBoostHint(hint);
        }
    }

    private void SetupBoostHint(BoostHint boostHint)
    {
        // A trigger type paired with a level mode it does not accept falls through to the throw.
        // For example, a GlumpProximity hint listed for a Dig level makes Setup throw.
        // MovesRemaining and RepeatAttempt are accepted in any mode.
        if (boostHint.Trigger == BoostHint.TriggerType.DigTurnsRemaining && _levelDescription.LevelMode == LevelDescription.LevelModeType.Dig)
        {
            // Truncates the limiter value to a whole turn count; for example, 20.0 gives a
            // countdown that starts at 20.
            int targetTurns = (int) _levelDescription.LimiterValue;

            DigTurnsRemainingBoostHintTrigger digTurnsRemainingHintTrigger = new DigTurnsRemainingBoostHintTrigger(boostHint, this, targetTurns);
            
            _boostHintTriggers.Add(digTurnsRemainingHintTrigger);
        } 
        else if (boostHint.Trigger == BoostHint.TriggerType.GlumpProximity && _levelDescription.LevelMode == LevelDescription.LevelModeType.Home)
        {
            GlumpProximityBoostHintTrigger glumpProximityBoostHintTrigger = new GlumpProximityBoostHintTrigger(boostHint, this);
            
            _boostHintTriggers.Add(glumpProximityBoostHintTrigger);
        }
        else if (boostHint.Trigger == BoostHint.TriggerType.MoshlingNotProgressed && _levelDescription.LevelMode == LevelDescription.LevelModeType.Home)
        {
            MoshlingNotProgressedBoostHintTrigger moshlingNotProgressedBoostHintTrigger = new MoshlingNotProgressedBoostHintTrigger(boostHint, this);
            
            _boostHintTriggers.Add(moshlingNotProgressedBoostHintTrigger);
        }
        else if (boostHint.Trigger == BoostHint.TriggerType.MovesRemaining)
        {
            int targetTurns = (int) _levelDescription.LimiterValue;

            MovesRemainingBoostHintTrigger movesRemainingHintTrigger = new MovesRemainingBoostHintTrigger(boostHint, this, targetTurns);
            
            _boostHintTriggers.Add(movesRemainingHintTrigger);
        }
        else if (boostHint.Trigger == BoostHint.TriggerType.RepeatAttempt)
        {
            RepeatAttemptBoostHintTrigger repeatAttemptBoostHintTrigger = new RepeatAttemptBoostHintTrigger(boostHint, this);
        	
            _boostHintTriggers.Add(repeatAttemptBoostHintTrigger);
        }
        else if (boostHint.Trigger == BoostHint.TriggerType.SludgeProximity && 
             (_levelDescription.LevelMode == LevelDescription.LevelModeType.Home || 
              _levelDescription.LevelMode == LevelDescription.LevelModeType.Dig ||
              _levelDescription.LevelMode == LevelDescription.LevelModeType.Drop))
        {
            SludgeProximityBoostHintTrigger sludgeProximityBoostHintTrigger = new SludgeProximityBoostHintTrigger(boostHint, this);
            
            _boostHintTriggers.Add(sludgeProximityBoostHintTrigger);
        }
        else
        {
            throw new System.InvalidOperationException(string.Format("Unrecognised Boost Hint Trigger type {0}", boostHint.Trigger));
        }
    }
    
    /// <summary>
    /// Returns whether the hint was shown; the trigger stores the result, so a refused hint can be
    /// tried again on a later event.
    /// </summary>
    public bool ShowHint(string hintTextKey, BoostHint.UIElementType uiElementType, float duration)
    {
        // Don't show hints if touches are disabled (e.g. during Quest Steps tutorials)
        if (SingletonBehaviour<GameTouchManager>.Instance == null || !(SingletonBehaviour<GameTouchManager>.Instance.IsHandlingTouches)) { return false; }

        _showingHint = true;
        
        // With ShowFezOwl off, the bubble stays hidden, but the highlight and the showing flag
        // still apply for the duration.
        if (Defines.ShowFezOwl)
        {
            _HintText.locaKey = hintTextKey;
            _speechBubbleParent.SetActive(true);
        }

        // The highlight uses the same duration as the bubble; None has no case, so nothing is
        // highlighted.
        switch (uiElementType)
        {
            case BoostHint.UIElementType.TeleportBoostButton:
                ((Match3.InGameBoostButton)SingletonBehaviour<InGameBoostHolder>.Instance._TeleportButton).ShowHighlight(duration);
                break;
            case BoostHint.UIElementType.HammerBoostButton:
                ((Match3.InGameBoostButton)SingletonBehaviour<InGameBoostHolder>.Instance._HammerButton).ShowHighlight(duration);
                break;
            case BoostHint.UIElementType.ShuffleBoostButton:
                ((Match3.InGameBoostButton)SingletonBehaviour<InGameBoostHolder>.Instance._ShuffleButton).ShowHighlight(duration);
                break;
            case BoostHint.UIElementType.ShieldBoostButton:
                ((Match3.InGameBoostButton)SingletonBehaviour<InGameBoostHolder>.Instance._ShieldButton).ShowHighlight(duration);
                break;
            case BoostHint.UIElementType.LockTileButton:
                ((Match3.InGameBoostButton)SingletonBehaviour<InGameBoostHolder>.Instance._LockTileButton).ShowHighlight(duration);
                break;
            case BoostHint.UIElementType.TargetBox:
                SingletonBehaviour<GameVisuals>.Instance._GameHUD._TargetBox.ShowHintHighlight(duration);
                break;
        }

        StartCoroutine(WaitAndHideHint(duration));

        return true;
    }

    private IEnumerator WaitAndHideHint(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        HideHint();
    }

    /// <summary>
    /// Also called from Awake to hide the bubble at start.
    /// </summary>
    private void HideHint()
    {
        _showingHint = false;
        _speechBubbleParent.SetActive(false);
    }

}
