using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

public class BuildConfig : DependableSingleton<BuildConfig>
{
	public TextAsset _BuildConfig;
	public TextAsset _BuildConfigDistribution;
	public TextAsset _BuildConfigRelease;

	private static bool _initialized = false;
	private static Dictionary<string, object> _dataDictionary;


	protected override void Awake()
	{
		base.Awake();
		LoadData();
		Ready();
	}

	// If an environment variable exists with the requested key, that value is returned
	// instead of the value that's in the data dictionary.
	// This allows the server build system to override values when creating builds.
	public string GetValue(string key)
	{
		if (_dataDictionary == null)
			return null;

		string envVariablevalue = Environment.GetEnvironmentVariable(key);
		if (envVariablevalue != null)
			return envVariablevalue;

		object value;
		if (_dataDictionary.TryGetValue(key, out value))
			return value.ToString();

		return null;
	}

	private void LoadData()
	{
		// The flag is static, so the file is parsed once per process even if another instance
		// wakes.
		if (_initialized)
			return;

		_initialized = true;

		TextAsset assetDict = _BuildConfigDistribution;

		if (assetDict != null)
		{
			string jsonText = assetDict.text;
			var jsonDictionary = Json.Deserialize(jsonText);
			// If the JSON is not an object this stays null, and GetValue then returns null for
			// every key, even keys set in the environment.
			_dataDictionary = jsonDictionary as Dictionary<string, object>;
		}
	}
}
