using System;
using System.Collections.Generic;
using MiniJSON;

namespace Saving
{
	/// <summary>
	/// The player's save: named slots (saveables) written together as one JSON object
	/// {key: saveable data}. Subclasses say where it is kept. A slot registered after a load takes
	/// its value from the loaded data at once.
	/// </summary>
	public abstract class Save
	{
		private readonly Dictionary<string, Saveable> _saveables = new Dictionary<string, Saveable>();
		private Dictionary<string, object> _loadedData = new Dictionary<string, object>();

		public abstract void Commit();
		public abstract void Load(Action onLoaded);
		public abstract void Delete();

		/// <summary>
		/// Whether this save keeps the slots registered with RegisterBlobOnlyMobile.
		/// </summary>
		protected virtual bool KeepsMobileOnlyBlobs
		{
			get { return false; }
		}

		public T RegisterBlobAllPlatforms<T>(string key, T saveable) where T : Saveable
		{
			_saveables[key] = saveable;
			object data;
			if (_loadedData.TryGetValue(key, out data))
			{
				InitSaveable(key, saveable, data);
			}
			return saveable;
		}

		public T RegisterBlobOnlyMobile<T>(string key, T saveable) where T : Saveable
		{
			if (!KeepsMobileOnlyBlobs)
			{
				return saveable;
			}
			return RegisterBlobAllPlatforms(key, saveable);
		}

		protected string GetJsonFromSaveables()
		{
			// Data loaded for slots nobody registered (yet) is written back unchanged, so a slot
			// registered late in a run is not lost by an earlier commit.
			Dictionary<string, object> data = new Dictionary<string, object>(_loadedData);
			foreach (KeyValuePair<string, Saveable> entry in _saveables)
			{
				data[entry.Key] = entry.Value.GetSerializableData();
			}
			return Json.Serialize(data);
		}

		protected void LoadSaveablesFromDictionary(Dictionary<string, object> data)
		{
			_loadedData = data ?? new Dictionary<string, object>();
			foreach (KeyValuePair<string, Saveable> entry in _saveables)
			{
				object value;
				if (_loadedData.TryGetValue(entry.Key, out value))
				{
					InitSaveable(entry.Key, entry.Value, value);
				}
			}
		}

		private static void InitSaveable(string key, Saveable saveable, object data)
		{
			try
			{
				saveable.InitFromJSON(data);
			}
			catch (Exception e)
			{
				// A slot whose stored form no longer fits keeps its default.
				UnityEngine.Debug.LogError(string.Format("Save slot {0} could not be read: {1}", key, e.Message));
			}
		}
	}
}
