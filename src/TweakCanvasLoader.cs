/*
 * Loads tweak configuration from the Config folder under the application data path, reading one
 * combined config.bytes instead of per-type files. The type map still comes from TypeMap.json. A/B
 * data is taken from TweakService._NewABData, not from a file. It never loads on demand, and
 * CanLoadFile always reports false.
 */
using UnityEngine;
using System.Threading;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using MiniJSON;
using System.IO;

public class TweakCanvasLoader : TweakDataLoader
{
	public static string CANVAS_PATH = Application.dataPath + "/Config";
	protected override string ConfigPath
	{
		get { return CANVAS_PATH; }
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
		string configPath = FileSystemUtils.BuildPlatformSpecificPath(configFile);

		var request = new WWW(configPath);
		yield return request;

		while (request.isDone == false)
		{ Thread.Sleep(100); }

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

		// All types' values live in the single config.bytes, so TweakMapData is not consulted
		// here.
		string configFile = string.Format("{0}/config.bytes", ConfigPath);
		configFile = FileSystemUtils.BuildPlatformSpecificPath(configFile);
		var request = new WWW(configFile);
		yield return request;

		while (request.isDone == false)
		{ Thread.Sleep(100); }
		// A failed read of the base config is fatal here, unlike a missing A/B source, which just
		// leaves ABData empty.
		if (request.error != null)
		{
			throw new FileNotFoundException(string.Format("Error loading config file at {0}: {1}", configFile, request.error));
		}

		byte[] bytes = request.bytes;

		object deserializedObject = Deserializer.Deserialize(bytes);
		AdditivelyLoadValues(TweakData, deserializedObject);
	}

	protected override IEnumerator ASyncAdditivelyLoadABData(string gameVersion)
	{
		ABData = new Dictionary<string, object>();

		// Null means no A/B data is present, and loading ends with ABData empty.
		var dataMap = TweakService._NewABData;
		if (dataMap == null)
		{
			yield break;
		}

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

	public override bool CanLoadFile(string typeName, string uniqueID)
	{
		return false;
	}
}
