using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using com.rogusdev.UbJsonSharp;
using Fabric.Core;

/// <summary>
/// Base for platform loaders. Subclasses supply the config root and the three load steps. Process
/// runs those steps, and LoadFile merges per-object files into TweakData.
/// </summary>
public abstract class TweakDataLoader
{
    public Dictionary<string, object> TweakData { get; set; }
    public Dictionary<string, object> ABData { get; set; }
    public Dictionary<string, List<string>> TweakMapData { get; set; }
    public string ABVersion {get; set;}
    public float LoadedProgress { get; set; }
    public Action CompleteAction { get; set; }
    public bool ForceRefresh { get; set; }
    protected abstract string ConfigPath { get; set; }
    public abstract bool LoadOnDemand { get; set; }

    protected UbJsonDeserializer Deserializer { get; set; }

    public TweakDataLoader()
    {
        // "NA" is the version passed to ASyncAdditivelyLoadABData unless a caller sets another one
        // before Process.
        ABVersion = "NA";
        // A no-op default lets Process invoke CompleteAction without a null check.
        CompleteAction = () => { };
		Deserializer = new UbJsonDeserializer();
    }

    #region AdditiveLoading
    protected void AdditivelyLoadValues(Dictionary<string, object> originalData, object deserializedJSON)
    {
        // Anything other than a string-keyed dictionary (a list, a scalar or null) is ignored
        // rather than merged.
        var objectMap = deserializedJSON as Dictionary<string, object>;
        if (objectMap != null)
        {
            AddObjectData(originalData, objectMap);
        }
    }

    void AddObjectData(Dictionary<string, object> originalData, Dictionary<string, object> newObjectTweakMap)
    {
        // Only need to merge the first few layers of dictionaries / arrays since these will hold all of the
        // object configuration data and everything below is reference read only config data.
        RecursivelyUpdateDictionary(originalData, newObjectTweakMap, 3);
    }

    // Note: this function only works when the bottom-level dictionaries do not contain new information, but instead
    // exclusively reference read-only data, so merging essentially only works 3 layers down (before it becomes read-only)
    void RecursivelyUpdateDictionary(Dictionary<string, object> oldDictionary, Dictionary<string, object> newDictionary, int levels)
    {
        // For each key in the new dictionary
        foreach (var kvp in newDictionary)
        {
            var key = kvp.Key;

            // The old dictionary doesn't have the key, so immediately insert the new element
            if (!oldDictionary.ContainsKey(key))
            {
                oldDictionary.Add(key, kvp.Value);
            }
            // If the old dictionary contains a dictionary for the key, merge the dictionaries
            else if (oldDictionary[key] is Dictionary<string, object> )
            {
                // The new value for this key must also be a dictionary, or the cast throws
                // InvalidCastException.
                RecursivelyUpdateDictionary((Dictionary<string, object>)oldDictionary[key], (Dictionary<string, object>)kvp.Value, levels - 1);
            }
            // Otherwise its a simple value swap, just swap it out
            else
            {
                // Lists and scalars are replaced whole, not merged element by element.
                oldDictionary[key] = kvp.Value;
            }
        }
    }
    #endregion

    /// <summary>
    /// Reads ConfigPath/typeName/uniqueID.bytes as UBJSON, e.g. "Unit" and "42" give
    /// ".../Unit/42.bytes". It throws if the file is missing or its root isn't a dictionary.
    /// </summary>
    public void LoadFile(string typeName, string uniqueID)
    {
		var dataPath = string.Format("{0}/{1}/{2}.bytes", ConfigPath, typeName, uniqueID);
		var data = File.ReadAllBytes(dataPath);
		var deserializedData = Deserializer.Deserialize(data);

		var dataMap = (Dictionary<string, object>)deserializedData;

		AdditivelyLoadValues( TweakData, dataMap );
    }
		
    #region Process

    protected abstract IEnumerator ASyncLoadTweakMap( );
    protected abstract IEnumerator ASyncLoadBaseTweakData( );
    protected abstract IEnumerator ASyncAdditivelyLoadABData(string gameVersion );
    public abstract bool CanLoadFile(string typeName, string uniqueID);

    public virtual IEnumerator Process( )
    {
        // Reuses the data TweakSystem already holds. The completion action still fires once and is
        // then cleared.
        if ( !ForceRefresh && TweakSystem.Instance.HasData( ) )
        {
            TweakData = TweakSystem.Instance.Data;
            
            CompleteAction();
            CompleteAction = () => { };
            yield break;
        }

        // Maps supplied through the factory are kept; only null ones are allocated.
        if ( TweakMapData == null )
        {
            TweakMapData = new Dictionary<string, List<string>>( );
        }

        if ( TweakData == null )
        {
            TweakData = new Dictionary<string, object>( );
        }

        if ( ABData == null )
        {
            ABData = new Dictionary<string, object>( );
        }

        {
            // Inner iterators are stepped by hand so their yields reach the caller's coroutine
            // runner. AB overrides load last, after the type map and base data.
            IEnumerator it = ASyncLoadTweakMap( );
            while ( it.MoveNext( ) )
            {
                yield return it.Current;
            }
        }

        {
            IEnumerator it = ASyncLoadBaseTweakData();
            while ( it.MoveNext() )
            {
                yield return it.Current;
            }
        }

        {
            IEnumerator it = ASyncAdditivelyLoadABData( ABVersion );
            while ( it.MoveNext( ) )
            {
                yield return it.Current;
            }
        }

        // ForceRefresh refreshes unconditionally; otherwise TweakSystem decides whether a refresh
        // is needed.
        if ( ForceRefresh )
        {
            TweakSystem.Instance.RefreshFromLoader( this );
        }
        else
        {
            TweakSystem.Instance.RefreshFromLoaderIfNeeded( this );
        }

        // Cleared after running so a repeated Process call doesn't fire the same callback again.
        CompleteAction();
        CompleteAction = () => { };
    }

    #endregion
}
