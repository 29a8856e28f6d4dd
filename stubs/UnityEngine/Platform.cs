// Stand-in for the Unity engine's device services: SystemInfo, Handheld, Android Java bridge, Social, CrashReport (engine not available here). A device without those services.
using System;
using System.Collections.Generic;

namespace UnityEngine {

    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    public static class SystemInfo {
        static string _id;
        public static string deviceUniqueIdentifier {
            // The identifier is a new random value for each run of the process and is not kept,
            // whereas Unity gives a value that stays the same on one device.
            get { if (_id == null) _id = "device-" + Guid.NewGuid().ToString("N").Substring(0, 16); return _id; }
        }
        /// <summary>
        /// Model, name, operating system, memory sizes, GPU name, processor type, shader level and
        /// support flags are fixed values rather than read from the hardware as in Unity; only
        /// processorCount comes from the host machine.
        /// </summary>
        public static string deviceModel { get { return "Stand-in Android Device"; } }
        public static string deviceName { get { return "stand-in"; } }
        public static DeviceType deviceType { get { return DeviceType.Handheld; } }
        public static string operatingSystem { get { return "Android OS 4.4.2 / API-19"; } }
        public static int systemMemorySize { get { return 2048; } }
        public static int graphicsMemorySize { get { return 512; } }
        public static string graphicsDeviceName { get { return "Stand-in GPU"; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static string processorType { get { return "ARMv7"; } }
        public static bool supportsRenderTextures { get { return true; } }
        public static bool supportsImageEffects { get { return true; } }
        public static bool supportsVibration { get { return true; } }
        public static bool supportsGyroscope { get { return false; } }
        public static bool supportsAccelerometer { get { return false; } }
        public static bool supportsLocationService { get { return false; } }
        public static int graphicsShaderLevel { get { return 30; } }
        /// <summary>
        /// Every format is reported as supported, whereas Unity asks the graphics device.
        /// </summary>
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }
    }

    public static class Handheld {
        public static bool PlayFullScreenMovie(string path) { return PlayFullScreenMovie(path, Color.black, FullScreenMovieControlMode.Full, FullScreenMovieScalingMode.AspectFit); }
        public static bool PlayFullScreenMovie(string path, Color bgColor) { return PlayFullScreenMovie(path, bgColor, FullScreenMovieControlMode.Full, FullScreenMovieScalingMode.AspectFit); }
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode) { return PlayFullScreenMovie(path, bgColor, controlMode, FullScreenMovieScalingMode.AspectFit); }

        static bool _moviePlaying;

        // As on a device, the movie plays over the player, which is paused until it ends; with no video here it ends at once.
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode) {
            Debug.Log("[Player] Handheld.PlayFullScreenMovie " + path + " (" + controlMode + ", " + scalingMode + "; no video playback here)");
            _moviePlaying = true;
            return true;
        }

        // Before the next frame: the player pauses for the movie and resumes after it.
        internal static void EndMovie() {
            if (!_moviePlaying) return;
            _moviePlaying = false;
            PlayerHost.SendApplicationPause(true);
            PlayerHost.SendApplicationPause(false);
        }

        /// <summary>
        /// Only a log line is written and nothing vibrates, unlike Unity on a handheld.
        /// </summary>
        public static void Vibrate() { Debug.Log("[Player] Handheld.Vibrate"); }
        /// <summary>
        /// The activity indicator methods have empty bodies, so no indicator is ever shown, unlike
        /// Unity on a device.
        /// </summary>
        public static void SetActivityIndicatorStyle(int style) { }
        public static void StartActivityIndicator() { }
        public static void StopActivityIndicator() { }
        public static bool use32BitDisplayBuffer { get; set; } = true;
    }

    // The Java side of Android is not here: calls are logged and answer the default value.
    public class AndroidJavaObject : IDisposable {
        protected string _className;

        /// <summary>
        /// Any class name is accepted, whereas Unity looks the class up through JNI and throws an
        /// AndroidJavaException when it is not found; likewise Unity throws for a missing method or
        /// field where this stub logs and answers a default value.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args) {
            _className = className;
            Debug.Log("[Player] new AndroidJavaObject " + className);
        }

        internal AndroidJavaObject() { }

        public void Call(string methodName, params object[] args) { Log("Call", methodName); }
        public T Call<T>(string methodName, params object[] args) { Log("Call", methodName); return Default<T>(); }
        public void CallStatic(string methodName, params object[] args) { CallStatic<object>(methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) {
            Func<string, object[], object> plugin;
            if (AndroidJavaPlugins.Find(_className, out plugin)) return (T)plugin(methodName, args);
            Log("CallStatic", methodName);
            return Default<T>();
        }
        public T Get<T>(string fieldName) { Log("Get", fieldName); return Default<T>(); }
        public void Set<T>(string fieldName, T val) { Log("Set", fieldName); }
        public T GetStatic<T>(string fieldName) { Log("GetStatic", fieldName); return Default<T>(); }
        public void SetStatic<T>(string fieldName, T val) { Log("SetStatic", fieldName); }
        /// <summary>
        /// Both raw pointers are IntPtr.Zero, whereas Unity hands back JNI references.
        /// </summary>
        public IntPtr GetRawObject() { return IntPtr.Zero; }
        public IntPtr GetRawClass() { return IntPtr.Zero; }
        /// <summary>
        /// Nothing is released here, whereas Unity's Dispose frees the Java reference the object
        /// holds.
        /// </summary>
        public void Dispose() { }

        void Log(string what, string member) { Debug.Log("[Player] " + _className + "." + what + " " + member + " (no Java here)"); }

        // Objects come back as objects of the same stand-in so that call chains keep going; strings empty, values zero.
        T Default<T>() {
            if (typeof(T) == typeof(string)) return (T)(object)"";
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject { _className = _className + "#object" };
            return default(T);
        }
    }

    /// <summary>
    /// Stand-ins for Java plugins, by Java class name: a static call to a registered class goes to its handler
    /// (method name, arguments; returns the answer) instead of being logged as missing.
    /// </summary>
    public static class AndroidJavaPlugins {
        static readonly Dictionary<string, Func<string, object[], object>> _plugins = new Dictionary<string, Func<string, object[], object>>();

        public static void Register(string className, Func<string, object[], object> staticCall) { lock (_plugins) _plugins[className] = staticCall; }

        internal static bool Find(string className, out Func<string, object[], object> staticCall) {
            lock (_plugins) return _plugins.TryGetValue(className ?? "", out staticCall);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject {
        public AndroidJavaClass(string className) { _className = className; Debug.Log("[Player] AndroidJavaClass " + className); }
    }

    public class AndroidJavaProxy {
        public readonly AndroidJavaClass javaInterface;
        public AndroidJavaProxy(string javaInterface) { this.javaInterface = new AndroidJavaClass(javaInterface); }
    }

    public sealed class CrashReport {
        /// <summary>
        /// No crash reports ever exist here: reports is empty, lastReport is null and both removal
        /// methods do nothing, whereas Unity lists reports from earlier crashes on platforms that
        /// keep them.
        /// </summary>
        public static CrashReport[] reports { get { return new CrashReport[0]; } }
        public static CrashReport lastReport { get { return null; } }
        public static void RemoveAll() { }
        public DateTime time { get; private set; }
        public string text { get; private set; }
        public void Remove() { }
    }
}

namespace UnityEngine.SocialPlatforms {

    public interface ILocalUser : IUserProfile {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
        IUserProfile[] friends { get; }
        bool underage { get; }
        void LoadFriends(Action<bool> callback);
    }

    public interface IUserProfile {
        string userName { get; }
        string id { get; }
        bool isFriend { get; }
        UserState state { get; }
        Texture2D image { get; }
    }

    public enum UserState { Online = 0, OnlineAndAway = 1, OnlineAndBusy = 2, Offline = 3, Playing = 4 }

    public interface IAchievement {
        string id { get; set; }
        double percentCompleted { get; set; }
        bool completed { get; }
        void ReportProgress(Action<bool> callback);
    }

    public interface ISocialPlatform {
        ILocalUser localUser { get; }
        void Authenticate(ILocalUser user, Action<bool> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }

    // No social platform on this device: never signed in.
    internal sealed class LocalUser : ILocalUser {
        public void Authenticate(Action<bool> callback) { Debug.Log("[Player] Social.localUser.Authenticate: no social platform"); if (callback != null) callback(false); }
        public bool authenticated { get { return false; } }
        public IUserProfile[] friends { get { return new IUserProfile[0]; } }
        public bool underage { get { return false; } }
        public void LoadFriends(Action<bool> callback) { if (callback != null) callback(false); }
        public string userName { get { return ""; } }
        public string id { get { return ""; } }
        public bool isFriend { get { return false; } }
        public UserState state { get { return UserState.Offline; } }
        public Texture2D image { get { return null; } }
    }

    internal sealed class NoPlatform : ISocialPlatform {
        internal LocalUser _user = new LocalUser();
        public ILocalUser localUser { get { return _user; } }
        public void Authenticate(ILocalUser user, Action<bool> callback) { user.Authenticate(callback); }
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
        public void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(false); }
        public void ShowAchievementsUI() { Debug.Log("[Player] Social.ShowAchievementsUI: no social platform"); }
        public void ShowLeaderboardUI() { Debug.Log("[Player] Social.ShowLeaderboardUI: no social platform"); }
    }
}

namespace UnityEngine {
    using UnityEngine.SocialPlatforms;

    public static class Social {
        static ISocialPlatform _active = new NoPlatform();
        public static ISocialPlatform Active { get { return _active; } set { _active = value ?? new NoPlatform(); } }
        public static ILocalUser localUser { get { return _active.localUser; } }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { _active.ReportProgress(achievementID, progress, callback); }
        public static void ReportScore(long score, string board, Action<bool> callback) { _active.ReportScore(score, board, callback); }
        public static void ShowAchievementsUI() { _active.ShowAchievementsUI(); }
        public static void ShowLeaderboardUI() { _active.ShowLeaderboardUI(); }
    }
}
