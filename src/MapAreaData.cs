/*
 * Holds one map area's data: its first level, its end node, moshlings grouped by collection set,
 * and a per-level table of named string fields such as "MoshlingReward", "LevelMode" and
 * "PreviousLevel". The constructor registers the instance with TweakAutoRegister under the area
 * name, and no code here assigns the serialized fields. LevelIDs filters the table's keys once and
 * caches them, and the moshling-to-level lookup walks that cached list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MapAreaData 
{
    #region SerializedValues
    [InspectorValue("_firstLevel", "The level ID of the first level in the area")]
    private string _firstLevel;

    [InspectorValue("_endNode", "The end Node of this area")]
    private string _endNode;

    [InspectorValue("_moshlingsInCollectionSet", "All the moshlings in a specific set")]
    private Dictionary<int, List<string>> _moshlingsInCollectionSet;

    [InspectorValue("_preloadLevelInformation", "Dictionary of levels to their information")]
    private Dictionary<string, Dictionary<string, string>> _preloadLevelInformation;
    #endregion

    #region Private
    private List<string> _levelIDs;
    private string _areaName;
    #endregion

    #region Protected
    protected TweakAutoRegister _tweakAutoRegister;
    #endregion

    #region Constructors
    public MapAreaData(string areaName)
    {
        _areaName = areaName;
        // TweakAutoRegister to store tweakable settings in the Data class
        _tweakAutoRegister = new TweakAutoRegister(this, "MapAreaData", _areaName);
    }
    #endregion

    #region Public
    public List<string> LevelIDs 
    {
        get
        {
            // Lazy load level ids, leaving out gate and end nodes
            if (_levelIDs == null)
            {
                // Any key containing "Gate" or "End" anywhere is dropped, so "Level_Gate2" or
                // "EndNode" are excluded. The list is built once, so later changes to the table
                // are not reflected.
                _levelIDs = _preloadLevelInformation.Keys.Where(levelID => !levelID.Contains("Gate") && !levelID.Contains("End")).ToList();
            }

            return _levelIDs;
        }
    }

	public IEnumerable<string> AllNodes 
    {
		get 
        {
			return _preloadLevelInformation.Keys;
		}
	}

    public string FirstLevel { get { return _firstLevel; } }
    public string EndNode { get { return _endNode; } }

    public string GetPreLoadMoshlingForLevelID(string levelID)
    {
        // Only this getter checks the level key up front. The others throw the dictionary's own
        // KeyNotFoundException, and a missing inner field throws here too.
        if (!_preloadLevelInformation.ContainsKey(levelID))
        {
            throw new KeyNotFoundException(string.Format("_preloadLevelInformation {0} doesn't contain information for levelID : {1}", _areaName, levelID));
        }
        return _preloadLevelInformation[levelID]["MoshlingReward"];
    }

    public LevelDescription.LevelModeType GetPreLoadLevelModeForLevelID(string levelID)
    {
        return EnumUtils.ParseEnum<LevelDescription.LevelModeType>(_preloadLevelInformation[levelID]["LevelMode"]);
    }

    public string GetPreLoadPreviousLevelForLevelID(string levelID)
    {
        return _preloadLevelInformation[levelID]["PreviousLevel"];
    }

    public string GetPreLoadLevelIDForMoshling(string moshling)
    {
        // Returns the first matching level in key order, or an empty string if none matches. Gate
        // and End nodes are never searched.
        foreach (string levelId in LevelIDs)
        {
            string moshlingRewardInLevel = GetPreLoadMoshlingForLevelID(levelId);
            if (moshlingRewardInLevel == moshling)
            {
                return levelId;
            }
        }
        return string.Empty;
    }

    public List<string> GetMoshlingsInCollectionSet(int collectionSet)
    {
        // An unknown set gets a fresh empty list. A known set returns the stored list itself, so a
        // caller's edits change the area data.
        if (_moshlingsInCollectionSet.ContainsKey(collectionSet))
        {
            return _moshlingsInCollectionSet[collectionSet];
        }
        return new List<string>();
    }

    public List<string> GetMoshlingsInArea()
    {
        var moshlings = new List<string>();

        foreach (var keyAndValue in _moshlingsInCollectionSet)
        {
            // Empty names are skipped, and a moshling listed in two sets is added twice.
            keyAndValue.Value.Where(moshling => moshling != string.Empty).ForEach(moshling => moshlings.Add(moshling));
        }
        return moshlings;
    }
    #endregion
}
