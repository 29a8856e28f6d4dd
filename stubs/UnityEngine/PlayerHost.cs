// Stand-in for the Unity player's side of the engine: the small API the player program (stubs/Player) and tests drive it with.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {

    public static class PlayerHost {
        static string _persistentDataPath;
        static string _repoRoot;
        static string _streamingAssetsPath;
        static string _dataPath;

        /// <summary>Creates the root objects of a scene (call CreateSceneRoot inside). Return false if the scene is unknown.</summary>
        public static Func<string, bool> SceneLoader;

        /// <summary>Scene names in build order (Application.loadedLevel is the index here). A scene not listed gets an index when first loaded if the loader knows it.</summary>
        public static List<string> BuildScenes = new List<string>();

        /// <summary>Says whether a scene not in BuildScenes exists (e.g. "Area7"); it is then appended to BuildScenes.</summary>
        public static Func<string, bool> SceneExists;

        public static bool QuitRequested { get; set; }

        static int _pendingNetwork;

        /// <summary>HTTP requests under way (WWW and the game's web client); the fast player waits for them between frames.</summary>
        public static int PendingNetwork { get { return System.Threading.Volatile.Read(ref _pendingNetwork); } }
        public static void NetworkBegin() { System.Threading.Interlocked.Increment(ref _pendingNetwork); }
        public static void NetworkEnd() { System.Threading.Interlocked.Decrement(ref _pendingNetwork); }

        // Paths ---------------------------------------------------------------------------------

        /// <summary>The checkout's root (folder holding Game.slnx): found from the current directory or this assembly, or set.</summary>
        public static string RepoRoot {
            get {
                if (_repoRoot == null) _repoRoot = FindRepoRoot(Directory.GetCurrentDirectory()) ?? FindRepoRoot(AppContext.BaseDirectory) ?? Directory.GetCurrentDirectory();
                return _repoRoot;
            }
            set { _repoRoot = value; }
        }

        static string FindRepoRoot(string start) {
            for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent) {
                if (File.Exists(Path.Combine(d.FullName, "Game.slnx"))) return d.FullName;
            }
            return null;
        }

        public static string PersistentDataPath {
            get {
                if (_persistentDataPath == null) {
                    _persistentDataPath = Path.Combine(Path.GetTempPath(), "player-data-" + Guid.NewGuid().ToString("N").Substring(0, 12));
                }
                Directory.CreateDirectory(_persistentDataPath);
                return _persistentDataPath;
            }
            set { _persistentDataPath = value == null ? null : Path.GetFullPath(value); PlayerPrefs.Unload(); }
        }

        public static string StreamingAssetsPath {
            get { return _streamingAssetsPath ?? Path.Combine(RepoRoot, "Assets", "StreamingAssets").Replace('\\', '/'); }
            set { _streamingAssetsPath = value; }
        }

        public static string DataPath {
            get { return _dataPath ?? Path.Combine(RepoRoot, "Assets").Replace('\\', '/'); }
            set { _dataPath = value; }
        }

        public static string ResourcesPath { get { return Path.Combine(RepoRoot, "Assets", "Resources"); } }

        public static void SetScreenSize(int width, int height) { Screen.SetSize(width, height); }

        /// <summary>The device's locale as Android writes it ("en_GB"): the machine's unless set; "" for the invariant culture.</summary>
        public static string DeviceLocale = MachineLocale();

        static string MachineLocale() { return System.Globalization.CultureInfo.CurrentCulture.Name.Replace('-', '_'); }

        /// <summary>Fixed game-time step of one frame (default 1/60 s).</summary>
        public static float FrameStep { get { return Time.Step; } set { Time.Step = value; } }

        // Scenes ---------------------------------------------------------------------------------

        internal static int SceneIndex(string name) {
            int i = BuildScenes.IndexOf(name);
            if (i >= 0) return i;
            if (SceneLoader == null || SceneExists == null || !SceneExists(name)) return -1;
            BuildScenes.Add(name);
            return BuildScenes.Count - 1;
        }

        internal static string SceneName(int index) {
            return index >= 0 && index < BuildScenes.Count ? BuildScenes[index] : "<scene " + index + ">";
        }

        /// <summary>Loads a scene now (outside a frame), e.g. the first scene before the first frame.</summary>
        public static void LoadScene(string name) { Engine.LoadScene(name, false); }

        /// <summary>
        /// Creates a scene root with the components whose class names are given (types searched in the loaded
        /// assemblies; a missing one is logged and skipped). Serialized fields left null get blank values first,
        /// as the scene's wiring would have set them; Awake runs once the scene is built (or at once outside a load).
        /// </summary>
        public static GameObject CreateSceneRoot(string objectName, params string[] componentClassNames) {
            GameObject go = new GameObject(objectName);
            go._activeSelf = false;
            List<Component> added = new List<Component>();
            foreach (string cn in componentClassNames) {
                Type t = Engine.FindType(cn, typeof(Component));
                if (t == null) {
                    Debug.LogWarning("[Player] no component class '" + cn + "' in the loaded assemblies; '" + objectName + "' is created without it");
                    continue;
                }
                Component c = go.AddComponent(t);
                if (c != null) added.Add(c);
            }
            foreach (Component c in added) Placeholders.Fill(c);
            if (Engine.IsBuildingScene) Engine.AddBuildingRoot(go); else go.SetActive(true);
            return go;
        }

        /// <summary>Finds a component type by class name in the loaded assemblies (null when absent).</summary>
        public static Type FindComponentType(string className) { return Engine.FindType(className, typeof(Component)); }

        // Frames ---------------------------------------------------------------------------------

        public static void RunFrame() { Engine.RunFrame(); }

        public static int FrameCount { get { return Time.frameCount; } }

        // Input for the next frame ----------------------------------------------------------------

        public static void TouchDown(int fingerId, float x, float y) { Input.Feed(fingerId, TouchPhase.Began, new Vector2(x, y)); }
        public static void TouchMove(int fingerId, float x, float y) { Input.Feed(fingerId, TouchPhase.Moved, new Vector2(x, y)); }
        public static void TouchUp(int fingerId, float x, float y) { Input.Feed(fingerId, TouchPhase.Ended, new Vector2(x, y)); }
        public static void KeyDown(KeyCode key) { Input.FeedKey(key, true); }
        public static void KeyUp(KeyCode key) { Input.FeedKey(key, false); }

        // Inspection ------------------------------------------------------------------------------

        public static GameObject[] RootObjects() { return Engine.Roots(); }

        public static GameObject[] AllObjects() { return Engine.SceneObjects(); }

        /// <summary>Path of an object in the hierarchy ("Root/Child/Grandchild").</summary>
        public static string PathOf(GameObject go) { return go.transform.Path(); }

        /// <summary>Finds an object by path ("Root/Child"), by name, or by path suffix, active objects first.</summary>
        public static GameObject FindObject(string nameOrPath) {
            GameObject go = GameObject.Find(nameOrPath);
            if (go != null) return go;
            GameObject[] all = Engine.SceneObjects();
            return all.FirstOrDefault(g => g.activeInHierarchy && (PathOf(g) == nameOrPath || PathOf(g).EndsWith("/" + nameOrPath)))
                ?? all.FirstOrDefault(g => PathOf(g) == nameOrPath || g.name == nameOrPath || PathOf(g).EndsWith("/" + nameOrPath));
        }

        // Application events ------------------------------------------------------------------------

        public static void SendApplicationPause(bool paused) { Engine.SendToAll("OnApplicationPause", paused); }
        public static void SendApplicationFocus(bool focused) { Engine.SendToAll("OnApplicationFocus", focused); }
        public static void SendApplicationQuit() { Engine.SendToAll("OnApplicationQuit"); }

        /// <summary>Back to a clean engine: no objects, time 0, no input, prefs unloaded, placeholder prefabs dropped.</summary>
        public static void Reset() {
            Engine.Reset();
            AnimationEvents.Reset();
            Time.Reset();
            Input.Reset();
            Resources.Reset();
            PlayerPrefs.Unload();
            Camera.ResetAll();
            Application.ResetLogCallbacks();
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Screen.SetSize(1280, 720);
            DeviceLocale = MachineLocale();
            Engine.LoadedLevelName = "";
            Engine.LoadedLevel = -1;
            QuitRequested = false;
            SceneLoader = null;
            SceneExists = null;
            BuildScenes = new List<string>();
        }
    }
}
