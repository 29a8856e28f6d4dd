/*
 * Holds the settings for one boost hint: which event kind triggers it, the localization key for
 * its text, which UI element to highlight, a show probability, a display time, the levels it
 * applies to and the thresholds that the triggers read. The fields marked InspectorValue get
 * defaults here. The instance is passed to TweakAutoRegister under the "BoostHints" group and its
 * unique name when it is built. Triggers copy the values through the read-only properties when
 * BoostHintHUDUI creates them.
 */
using System.Collections.Generic;
using Opencoding.Console;
using UnityEngine;

public class BoostHint
{
    /// <summary>
    /// Selects which BoostHintTrigger subclass BoostHintHUDUI.SetupBoostHint builds; several of
    /// these are accepted there only for certain level modes.
    /// </summary>
    public enum TriggerType {
        DigTurnsRemaining,
        GlumpProximity,
        MoshlingNotProgressed,
        MovesRemaining,
        RepeatAttempt,
        SludgeProximity
    }
    
    /// <summary>
    /// Read by the switch in BoostHintHUDUI.ShowHint; None highlights nothing, but the hint text
    /// still shows.
    /// </summary>
    public enum UIElementType {
        None,
        HammerBoostButton,
        TeleportBoostButton,
        ShuffleBoostButton,
        ShieldBoostButton,
        LockTileButton,
        TargetBox
    }

    /// <summary>
    /// Kept in a field so the registration object stays referenced for as long as the hint exists.
    /// </summary>
    protected TweakAutoRegister _tweakAutoRegister;
    
    private string _uniqueName;

    [InspectorValue("_triggerType", "The type of trigger that fires the hint")]
    private TriggerType _triggerType;
    
    [InspectorValue("_hintText", "The text shown in the hint bubble", "")]
    private string _hintText;

    [InspectorValue("_highlightedElement", "The UI element highlighted by the hint")]
    private UIElementType _highlightedElement;

    /// <summary>
    /// Compared with a random value in the range 0 to 1: a value of 1 always passes, and 0 passes
    /// only when the random value is exactly 0.
    /// </summary>
    [InspectorValue("_probability", "The probability that the hint will be shown", 1f)]
    private float _probability;
    
    [InspectorValue("_duration", "The time that the hint is shown", 2f)]
    private float _duration;

    [InspectorValue("_levelsWhereOccurs", "The levels where the hint can be shown")]
    private List<string> _levelsWhereOccurs = new List<string>();
    
    /// <summary>
    /// Counts swaps of the home target gem; the hint can fire only while that count is at or below
    /// this value.
    /// </summary>
    [InspectorValue("_targetMoshlingProgress", "The distance the Moshling needs to have progressed for the hint to not show")]
    private int _targetMoshlingProgress = 10;

    /// <summary>
    /// The moves trigger fires at or below this many moves left; the Moshling trigger needs more
    /// than this many turns to have passed.
    /// </summary>
    [InspectorValue("_turnsThresholdValue", "The number of moves remaining at which the hint is triggered")]
    private int _turnsThresholdValue = 5;

    [InspectorValue("_numberOfRepeatAttempts", "The number of times the player has to play the same level for the hint to trigger")]
    private int _numberOfRepeatAttempts = 5;

    /// <summary>
    /// uniqueName comes from the tweak type map through BoostHintLoader, so it names a registered
    /// tweak entry.
    /// </summary>
    public BoostHint(string uniqueName)
    {
        _uniqueName = uniqueName;

        _tweakAutoRegister = new TweakAutoRegister(this, "BoostHints", _uniqueName);
    }

    public TriggerType Trigger { get { return _triggerType; } }
    public string HintText { get { return _hintText; } }
    public UIElementType HighlightedElement { get { return _highlightedElement; } }
    public float Probability { get { return _probability; } }
    public float Duration { get { return _duration; } }
    public int TargetMoshlingProgress { get { return _targetMoshlingProgress; } }
    public int TurnsThresholdValue { get { return _turnsThresholdValue; } }
    public int NumberOfRepeatAttempts {  get { return _numberOfRepeatAttempts; } }

    /// <summary>
    /// Matches the level name exactly, so an empty list means the hint shows on no level.
    /// </summary>
    public bool HintOccursOnLevel(string levelID)
    {
        return _levelsWhereOccurs.Contains(levelID);
    }
}
