using System;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;

namespace Saving
{
	/// <summary>
	/// The save kept on the device, in a file under persistentDataPath, in the same form as WebSave:
	/// scrambled text whose first line is the save version, then the JSON of all saveables. It keeps
	/// the mobile-only slots too. A save of another version is refused (the saveables keep their
	/// defaults) and is left on disk until the next commit replaces it.
	/// </summary>
	public class DeviceSave : Save
	{
		public const int MODULUS_VALUE = 23;
		public const int SAVE_VERSION = 1;
		public const string FILE_NAME = "save.dat";

		private readonly SimpleScrambler _simpleScrambler = new SimpleScrambler(MODULUS_VALUE);
		private readonly string _path;
		private string _lastWritten;

		public DeviceSave() : this(Path.Combine(Application.persistentDataPath, FILE_NAME))
		{
		}

		public DeviceSave(string path)
		{
			_path = path;
		}

		protected override bool KeepsMobileOnlyBlobs
		{
			get { return true; }
		}

		public override void Commit()
		{
			StringWriter writer = new StringWriter();
			writer.WriteLine(SAVE_VERSION.ToString());
			writer.Write(GetJsonFromSaveables());
			string scrambled = _simpleScrambler.Scramble(writer.ToString());
			if (scrambled == _lastWritten)
			{
				return;
			}
			string folder = Path.GetDirectoryName(_path);
			if (!string.IsNullOrEmpty(folder))
			{
				Directory.CreateDirectory(folder);
			}
			// Written beside the save and then moved over it, so a stop mid-write keeps the old save.
			string temporary = _path + ".tmp";
			File.WriteAllText(temporary, scrambled);
			File.Move(temporary, _path, true);
			_lastWritten = scrambled;
		}

		public override void Load(Action onLoaded)
		{
			try
			{
				if (File.Exists(_path))
				{
					string scrambled = File.ReadAllText(_path);
					Dictionary<string, object> data = ReadSaveText(_simpleScrambler.Unscramble(scrambled));
					LoadSaveablesFromDictionary(data);
					_lastWritten = scrambled;
				}
			}
			catch (Exception e)
			{
				Debug.LogError("Could not load the save: " + e.Message);
			}
			if (onLoaded != null)
			{
				onLoaded();
			}
		}

		public override void Delete()
		{
			if (File.Exists(_path))
			{
				File.Delete(_path);
			}
			_lastWritten = null;
		}

		/// <summary>
		/// Reads "version line, then JSON"; throws for an unknown version or a body that is not a
		/// JSON object.
		/// </summary>
		public static Dictionary<string, object> ReadSaveText(string text)
		{
			StringReader reader = new StringReader(text);
			string versionLine = reader.ReadLine();
			int version;
			if (!int.TryParse(versionLine, out version) || version != SAVE_VERSION)
			{
				throw new InvalidOperationException("Encountered unrecognised save version");
			}
			Dictionary<string, object> data = Json.Deserialize(reader.ReadToEnd()) as Dictionary<string, object>;
			if (data == null)
			{
				throw new InvalidOperationException("The save holds no data");
			}
			return data;
		}
	}
}
