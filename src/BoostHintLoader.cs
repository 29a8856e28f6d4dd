/*
 * Caches one BoostHint for each name listed under "BoostHints" in the tweak type map and builds
 * them on the first load. It then returns the cached hints whose level list contains a given level
 * name.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class BoostHintLoader
{
    private static List<BoostHint> _boostHints = new List<BoostHint>();

    public static void LoadBoostHints()
    {
        // Once the list has entries, later calls return at once.
        if(_boostHints != null && _boostHints.Count > 0) return;

        List<string> uniqueNames = TweakSystem.Instance.TweakTypeMap["BoostHints"];
        foreach(string uniqueName in uniqueNames)
        {
            BoostHint boostHint = new BoostHint(uniqueName);
            _boostHints.Add(boostHint);
        }
    }
    
    public static List<BoostHint> GetBoostHintsForLevel(string levelID)
    {
        return _boostHints.Where(hint => hint.HintOccursOnLevel(levelID)).ToList();
    }
}
