using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using Fabric.Core;

using com.rogusdev.UbJsonSharp;
using MiniJSON;

public class TweakiOSLoader : TweakDataLoader
{
	/// <summary>
	/// Computed once when the class is first used, from Unity's streaming assets folder.
	/// </summary>
	public static string BUNDLE_PATH = Application.streamingAssetsPath + "/Config";
	
	#region implemented abstract members of TweakDataloader
	/// <summary>
	/// The setter is a no-op, so the path always stays BUNDLE_PATH.
	/// </summary>
	protected override string ConfigPath {  get { return BUNDLE_PATH; } set {; } }
    /// <summary>
    /// Always true because objects load later through LoadFile, which is why base data loading
    /// yields nothing.
    /// </summary>
    public override bool LoadOnDemand { get { return true; } set { ; } }

	protected override IEnumerator ASyncLoadTweakMap ()
	{
		// Replaces any earlier map, so entries come only from TypeMap.json.
		TweakMapData = new Dictionary<string, List<string>>();

		string configFile = string.Format ("{0}/{1}", ConfigPath, "TypeMap.json");

        configFile = FileSystemUtils.BuildPlatformSpecificPath(configFile);

		WWW request = new WWW(configFile);

		// Yielding the WWW resumes the coroutine once the download finishes.
		yield return request;

		string json = request.text;

        // The format of the TypeMap has evoled to support Versioning for space savings, we current don't support them
        // However, the tweakdata system still assumes that there is one file per object type (one per entry in the map) so we need to just ignore the versions.
        Dictionary<String, object> deserializedData = (Dictionary<String, object>)Json.Deserialize(json);
        foreach (KeyValuePair<String, object> kvp in deserializedData)
        {
            List<object> list = (List<object>)kvp.Value;
            // OfType drops non-string entries, e.g. ["a", 2, "b"] becomes ["a", "b"].
            TweakMapData.Add(kvp.Key, list.OfType<String>().ToList());
        }
	}

	protected override IEnumerator ASyncLoadBaseTweakData ()
	{
        // The system will load individual files on demand. So, we no longer need to load config/xml files here.
        yield break;
	}

	protected override IEnumerator ASyncAdditivelyLoadABData (string gameVersion)
	{
		// Earlier overrides are discarded; this file is the only source.
		ABData = new Dictionary<String, object>();

		String abFile = FileSystemUtils.BuildPlatformSpecificPath(TweakSystem.Instance.ABDataFile(gameVersion));

		WWW request = new WWW(abFile);

		yield return request;

        // Fail to open file
        // No data is required.
        if (!String.IsNullOrEmpty(request.error))
        {
            yield break;
        }
        
		var json = request.text;
		var data = Json.Deserialize(json);

		// Remove the top level dictionary and extract the experiments array.
		var dataMap = data as Dictionary<String, object>;
        // "stateKey" must be present and be a string, or this line throws.
        TweakSystem.Instance.StateKey = (string)dataMap["stateKey"];

        object experimentsObject = null;

        // A payload without "experiments" still records its state key but adds no overrides.
        if (dataMap.TryGetValue("experiments", out experimentsObject))
        {
            var experiments = experimentsObject as List<object>;

            foreach (var experiment in experiments)
            {
                // Iterate over all the experiments, there could potentially be more than one in the case that the player is within multiple experiments
                // or if the server has included more than just one experiment in the A - B testing payload.
                var experimentMap = (Dictionary<String, object>)experiment;

                // Experiments merge in list order, so a later one overrides an earlier one's
                // values for the same key.
                AdditivelyLoadValues( ABData, experimentMap["gameData"] );
            }   
        }
    }

    public override bool CanLoadFile(string typeName, string uniqueID)
    {
        // Mirrors the path that LoadFile builds.
        var dataPath = string.Format("{0}/{1}/{2}.bytes", ConfigPath, typeName, uniqueID);

        return File.Exists(dataPath);
    }

	#endregion
}
