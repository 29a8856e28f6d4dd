// Stand-in for the Unity engine's Application (engine not available here): an Android device, scenes through the player.
using System;
using System.IO;

namespace UnityEngine {

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static LogCallback _logCallback;
        public static event LogCallback logMessageReceived;

        public static void RegisterLogCallback(LogCallback handler) { _logCallback = handler; }
        public static void RegisterLogCallbackThreaded(LogCallback handler) { _logCallback = handler; }

        internal static void DispatchLog(string condition, string stackTrace, LogType type) {
            LogCallback cb = _logCallback;
            LogCallback ev = logMessageReceived;
            try {
                if (cb != null) cb(condition, stackTrace, type);
                if (ev != null) ev(condition, stackTrace, type);
            } catch (Exception e) {
                Console.WriteLine("[Player] log callback failed: " + e);
            }
        }

        internal static bool HasLogCallbacks { get { return _logCallback != null || logMessageReceived != null; } }

        internal static void ResetLogCallbacks() { _logCallback = null; logMessageReceived = null; }

        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isWebPlayer { get { return false; } }
        public static bool isMobilePlatform { get { return true; } }
        public static bool isLoadingLevel { get { return false; } }

        public static string persistentDataPath { get { return PlayerHost.PersistentDataPath; } }
        public static string temporaryCachePath { get { return PlayerHost.PersistentDataPath; } }
        public static string streamingAssetsPath { get { return PlayerHost.StreamingAssetsPath; } }
        public static string dataPath { get { return PlayerHost.DataPath; } }

        public static string loadedLevelName { get { return Engine.LoadedLevelName; } }
        public static int loadedLevel { get { return Engine.LoadedLevel; } }
        public static int levelCount { get { return PlayerHost.BuildScenes.Count; } }

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        public static string unityVersion { get { return "4.6.0f1"; } }
        public static string absoluteURL { get { return ""; } }
        public static string srcValue { get { return ""; } }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        public static void LoadLevel(string name) { Engine.QueueLoad(name, false); }
        public static void LoadLevel(int index) { Engine.QueueLoad(PlayerHost.SceneName(index), false); }
        public static AsyncOperation LoadLevelAsync(string name) { return Engine.QueueLoad(name, false); }
        public static AsyncOperation LoadLevelAsync(int index) { return Engine.QueueLoad(PlayerHost.SceneName(index), false); }
        public static void LoadLevelAdditive(string name) { Engine.QueueLoad(name, true); }
        public static void LoadLevelAdditive(int index) { Engine.QueueLoad(PlayerHost.SceneName(index), true); }
        public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Engine.QueueLoad(name, true); }
        public static AsyncOperation LoadLevelAdditiveAsync(int index) { return Engine.QueueLoad(PlayerHost.SceneName(index), true); }

        public static void OpenURL(string url) { Debug.Log("[Player] Application.OpenURL " + url); }

        public static void ExternalCall(string functionName, params object[] args) {
            Debug.Log("[Player] Application.ExternalCall " + functionName + "(" + string.Join(", ", args ?? new object[0]) + ")");
        }

        public static void ExternalEval(string script) { Debug.Log("[Player] Application.ExternalEval " + script); }

        public static void Quit() {
            Debug.Log("[Player] Application.Quit");
            PlayerHost.QuitRequested = true;
        }

        public static void CaptureScreenshot(string filename) { Debug.Log("[Player] Application.CaptureScreenshot " + filename); }
    }
}
