/*
 * Base for objects that watch model events and decide when to show one hint. Subclasses keep their
 * own counters and call TryShowHint, which applies the hint's probability and lets each trigger
 * show its hint successfully at most once.
 */
using Match3;
using UnityEngine;

public abstract class BoostHintTrigger
{
    private BoostHintHUDUI _boostHintHudui;
    private bool _hasBeenShown;
    
    private string _hintText;
    private float _probability;
    private BoostHint.UIElementType _highlightedUIElement;
    private float _duration;
    
    public BoostHintTrigger(BoostHint boostHint, BoostHintHUDUI boostHintHudui)
	{
	    _hintText = boostHint.HintText;
        _probability = boostHint.Probability;
        _highlightedUIElement = boostHint.HighlightedElement;
        _duration = boostHint.Duration;
        _boostHintHudui = boostHintHudui;
    }

    public abstract void OnModelChangedEventViewed(ModelChangedEvent modelChangedEvent);

    protected void TryShowHint()
    {
        // Stays false when ShowHint refuses, so a later call can try again, rolling the
        // probability anew each time.
        if (_hasBeenShown) return;
        
        float randomValue = UnityEngine.Random.Range(0f, 1f);
        
        if (randomValue > _probability) return;

        _hasBeenShown = _boostHintHudui.ShowHint(_hintText, _highlightedUIElement, _duration);
    }
}
