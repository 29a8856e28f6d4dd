// Stand-in for the Unity engine's PlayerPrefs (engine not available here): kept in a JSON file inside persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine {

    public class PlayerPrefsException : Exception {
        public PlayerPrefsException(string error) : base(error) { }
    }

    public static class PlayerPrefs {
        // Each value is stored as "i:<int>", "f:<float>" or "s:<string>".
        static Dictionary<string, string> _values;
        static readonly object _lock = new object();

        /// <summary>
        /// The prefs live in a JSON file under persistentDataPath, unlike Unity, which keeps them
        /// in the platform's own store (the registry, a plist file, Android's shared preferences).
        /// </summary>
        static string FilePath { get { return Path.Combine(PlayerHost.PersistentDataPath, "PlayerPrefs.json"); } }

        internal static void Unload() { lock (_lock) _values = null; }

        static Dictionary<string, string> Values {
            get {
                if (_values == null) {
                    _values = new Dictionary<string, string>();
                    try {
                        if (File.Exists(FilePath)) _values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? _values;
                    } catch (Exception e) {
                        Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message);
                    }
                }
                return _values;
            }
        }

        static void Set(string key, string v) {
            // Each change is written to the file at once, unlike Unity, which writes prefs to disk
            // only on Save or when the application quits.
            lock (_lock) { Values[key] = v; Write(); }
        }

        static string Get(string key, char kind) {
            lock (_lock) {
                string v;
                return Values.TryGetValue(key, out v) && v.Length >= 2 && v[0] == kind ? v.Substring(2) : null;
            }
        }

        static void Write() {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }

        public static void SetInt(string key, int value) { Set(key, "i:" + value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, "f:" + value.ToString("R", CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, "s:" + (value ?? "")); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { string v = Get(key, 'i'); return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture); }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { string v = Get(key, 'f'); return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, 's') ?? defaultValue; }

        public static bool HasKey(string key) { lock (_lock) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (_lock) { if (Values.Remove(key)) Write(); } }
        public static void DeleteAll() { lock (_lock) { Values.Clear(); Write(); } }
        public static void Save() { lock (_lock) Write(); }
    }
}
