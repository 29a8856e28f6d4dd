/*
 * Models one level on the map. The constructor keeps the unique name and registers the node for
 * tweaking under a folder picked by its category. It then classes the node as LEVEL or GATE by
 * looking for "Gate" in DisplayLevelName, which builds a readable name on first use by removing a
 * run of zeros before the first other digit, and caches it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class LevelNode
{ 
    public TweakAutoRegister _tweakAutoRegister;
    
    public LevelNode()
    {
        // Leaves the name unset and skips tweak registration; NodeType keeps its default value,
        // LEVEL.
        return;
    }
    
    public LevelNode(string uniqueLevelName, LevelCategory levelCategory)
    {
        _uniqueLevelName = uniqueLevelName;

        string category = string.Empty;

        switch (levelCategory)
        {
            case LevelCategory.Core:        category = "Levels"; break;
            case LevelCategory.Cloud:       category = "CloudLevels"; break;
            // Any other value, such as Count, leaves the category empty.
            case LevelCategory.Validation:  category = "ValidationTestLevels"; break;
        }
        _tweakAutoRegister = new TweakAutoRegister(this, category, _uniqueLevelName);

        // Determine if this level is a regular level or a gate
        if (DisplayLevelName.Contains("Gate"))
        {
            // Contains is case-sensitive, so a name holding only lowercase "gate" is classed as
            // LEVEL.
            NodeType = LevelNodeType.GATE;
        }
        else
        {
            NodeType = LevelNodeType.LEVEL;
        }
    }

    /// <summary>
    /// Different types of categories available for levels. These categories indicate which level
    /// data/manager the level should query .
    /// </summary>
    public enum LevelCategory
    {
        Core = 0,
        Cloud = 1,
        Validation = 2,
        Count = 3
    }
    
    
    [InspectorValueAttribute("_uniqueLevelName", "The Unique Name for this Level")]
    protected string _uniqueLevelName;


    /// <summary>
    /// Different types of level node types.
    /// </summary>
    public enum LevelNodeType
    {
        LEVEL,
        GATE
    }
    
    
    // Properties
    public LevelNodeType NodeType
    {
        get;
        protected set;
    }
    
    
    public string UniqueLevelName
    {
        get
        {
            return _uniqueLevelName;
        }
        set
        {
            _uniqueLevelName = value;
        }
    }


    private string _displayName = string.Empty;

    public string DisplayLevelName
    {
        get
        {
            // An empty string marks the name as not yet built, so a result that is itself empty is
            // rebuilt on every read.
            if (_displayName == string.Empty)
            {
                int numberIndex = -1;
                int digitsToRemove = 0;
                bool foundNumber = false;
                for (int digitIndex = 0;
                    !foundNumber && digitIndex < _uniqueLevelName.Length;
                    ++digitIndex)
                {
                    char digit = _uniqueLevelName[digitIndex];

                    // Any character that is neither a letter nor '0' ends the scan, so zeros after
                    // the first nonzero digit are kept.
                    if (!char.IsLetter(digit) && (digit != '0'))
                    {
                        foundNumber = true;
                    }
                    else if (digit == '0')
                    {
                        if (numberIndex == -1)
                        {
                            numberIndex = digitIndex;
                            ++digitsToRemove;
                        }
                        else if (_uniqueLevelName[digitIndex - 1] == '0')
                        {
                            ++digitsToRemove;
                        }
                    }
                }
    
                // Example: "Level007" sets numberIndex to 5 and digitsToRemove to 2, giving
                // "Level7" and then "Level 7"; "Gate10" has no zero before its first nonzero digit
                // and is returned unchanged.
                if (numberIndex != -1)
                {
                    _displayName = _uniqueLevelName.Remove(numberIndex, digitsToRemove);
                    // A name that starts with zeros, such as "007", becomes "7" with no space
                    // added.
                    if (numberIndex != 0)
                    {
                        _displayName = _displayName.Insert(numberIndex, " ");
                    }
                }
                else
                {
                    _displayName = _uniqueLevelName;
                }
            }

            return _displayName;
        }
    }
}
