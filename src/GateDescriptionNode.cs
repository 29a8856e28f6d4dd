/*
 * Describes a level node that acts as a gate, holding the stars, keys and hard currency needed to
 * unlock it as Inspector-tweakable fields read through get-only properties.
 */
using UnityEngine;

public class GateDescriptionNode : LevelNode
{
    public GateDescriptionNode(string uniqueLevelName, LevelCategory levelCategory)
        : base(uniqueLevelName, levelCategory)
    {
        // Runs after the base constructor, so it replaces the LEVEL/GATE choice the base made from
        // the display name; a gate node stays GATE even when its name lacks "Gate".
        NodeType = LevelNodeType.GATE;
    }
    
    // Data we can tweak with and what is visible in the Inspector
    [InspectorValueAttribute("_starsRequired", "Stars needed to Unlock Gate")]
    private int _starsRequired = 43;
    
    [InspectorValueAttribute("_keysRequired", "Keys needed to Unlock Gate")]
    private int _keysRequired = 3;
    
    [InspectorValueAttribute("_hardCurrencyRequired", "Hard currency needed to Unlock Gate")]
    private int _hardCurrencyRequired = 66;
    
    
    // Properties
    public int StarsRequired
    {
        get
        {
            return _starsRequired;
        }
    }
    
    
    public int KeysRequired
    {
        get
        {
            return _keysRequired;
        }
    }


    public int HardCurrencyRequired
    {
        get
        {
            return _hardCurrencyRequired;
        }
    }
}
