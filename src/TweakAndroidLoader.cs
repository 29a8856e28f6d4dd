/*
 * Loads tweak configuration from the streaming assets Config folder through WWW requests, filling
 * the base loader's maps in coroutine steps. The type map comes from TypeMap.json and maps each
 * type folder name to its file names. Base data then loads each listed .bytes file, merges it into
 * TweakData and advances LoadedProgress. A/B data is read from a JSON file, and each experiment's
 * gameData is merged into ABData. ASyncLoadBaseTweakData relies on TweakMapData having been filled
 * by ASyncLoadTweakMap first.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;

public class TweakAndroidLoader : TweakDataLoader
{
	public static string BUNDLE_PATH = Application.streamingAssetsPath + "/Config";
	protected override string ConfigPath
	{
		get { return BUNDLE_PATH; }
		set { }
	}

	public override bool LoadOnDemand
	{
		get { return false; }
		set { }
	}

	protected override IEnumerator ASyncLoadTweakMap()
	{
		TweakMapData = new Dictionary<string, List<string>>();

		string configFile = string.Format("{0}/{1}", ConfigPath, "TypeMap.json");
		Debug.LogFormat(configFile, Color.green);
		var request = new WWW(configFile);
		yield return request;
		string json = request.text;

		var deserializedData = (Dictionary<string, object>)Json.Deserialize(json);
		foreach (var kvp in deserializedData)
		{
			var list = (List<object>)kvp.Value;
			TweakMapData.Add(kvp.Key, list.OfType<string>().ToList());
		}
	}

	protected override IEnumerator ASyncLoadBaseTweakData()
	{
		TweakData = new Dictionary<string, object>();
		float itemsToLoad = CalculateNumberOfItemsToLoad ();
		// Each file adds an equal share of 1, so with 4 files listed each adds 0.25 and progress
		// reaches 1 after the last. With no files this is float 1/0, infinity, but the loop then
		// never uses it.
		float itemLoadValue = 1f / itemsToLoad;

		foreach (var tweakMapData in TweakMapData)
		{
			var filesInMap = tweakMapData.Value;
			foreach (var tweakFile in filesInMap)
			{
				Debug.Log("Loaded tweak file " + LoadedProgress);
				string configFile = string.Format("{0}/{1}/{2}.bytes", ConfigPath, tweakMapData.Key, tweakFile);
				var request = new WWW(configFile);

				yield return request;
				byte[] bytes = request.bytes;

				object deserializedObject = Deserializer.Deserialize(bytes);
				AdditivelyLoadValues(TweakData, deserializedObject);

				LoadedProgress += itemLoadValue;
			}
		}
	}

	int CalculateNumberOfItemsToLoad()
	{
		int itemsToLoad = 0;

		foreach (var tweakMapData in TweakMapData)
			itemsToLoad += tweakMapData.Value.Count ();

		return itemsToLoad;
	}

	protected override IEnumerator ASyncAdditivelyLoadABData(string gameVersion)
	{
		ABData = new Dictionary<string, object>();

		string abFile = FileSystemUtils.BuildPlatformSpecificPath(TweakSystem.Instance.ABDataFile(gameVersion));
		var request = new WWW(abFile);
		yield return request;

		// A missing or failed A/B file ends loading with ABData left empty, not with an error.
		if (!string.IsNullOrEmpty(request.error))
		{
			yield break;
		}

		string json = request.text;
		var dataMap = Json.Deserialize(json) as Dictionary<string, object>;
		// stateKey is required, because the indexer throws if the JSON lacks it.
		TweakSystem.Instance.StateKey = ((string)dataMap["stateKey"]);

		object experimentsObject = null;
		if (dataMap.TryGetValue("experiments", out experimentsObject))
		{
			var experiments = experimentsObject as List<object>;
			foreach (var experiment in experiments)
			{
				var experimentMap = (Dictionary<string, object>)experiment;
				AdditivelyLoadValues(ABData, experimentMap["gameData"]);
			}
		}
	}

	/// <summary>
	/// Builds the same path as base loading and checks whether that type/ID file exists on the file
	/// system.
	/// </summary>
	public override bool CanLoadFile(string typeName, string uniqueID)
	{
		string configFile = string.Format("{0}/{1}/{2}.bytes", ConfigPath, typeName, uniqueID);
		return System.IO.File.Exists(configFile);
	}
}
