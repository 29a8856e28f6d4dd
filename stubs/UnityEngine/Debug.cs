// Stand-in for the Unity engine's Debug (engine not available here): log lines go to stdout.
using System;

namespace UnityEngine {

    public static class Debug {

        /// <summary>
        /// Always true in this stub, unlike Unity, where a player built without the development
        /// option gives false.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }
        public static bool developerConsoleVisible { get; set; }

        static readonly object _lock = new object();

        internal static void Write(LogType type, string message, string stackTrace) {
            string prefix = type == LogType.Error ? "ERROR: " : type == LogType.Exception ? "EXCEPTION: " :
                type == LogType.Warning ? "WARNING: " : type == LogType.Assert ? "ASSERT: " : "";
            lock (_lock) {
                Console.Out.WriteLine(prefix + (message ?? "Null").Replace("\r\n", "\n").Replace("\n", "\n    "));
                Console.Out.Flush();
            }
            Application.DispatchLog(message, stackTrace ?? (Application.HasLogCallbacks ? Environment.StackTrace : ""), type);
        }

        static string Str(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { Write(LogType.Log, Str(message), null); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Write(LogType.Warning, Str(message), null); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Write(LogType.Error, Str(message), null); }
        public static void LogError(object message, Object context) { LogError(message); }

        public static void LogException(Exception exception) {
            Write(LogType.Exception, exception == null ? "Null" : exception.GetType().Name + ": " + exception.Message, exception == null ? "" : exception.StackTrace);
            if (exception != null && exception.StackTrace != null) {
                lock (_lock) { Console.Out.WriteLine("    " + exception.ToString().Replace("\n", "\n    ")); }
            }
        }

        public static void LogException(Exception exception, Object context) { LogException(exception); }

        static string Format(string format, object[] args) {
            try { return args == null || args.Length == 0 ? format : string.Format(format, args); } catch (FormatException) { return format; }
        }

        public static void LogFormat(string format, params object[] args) { Log(Format(format, args)); }
        public static void LogFormat(Object context, string format, params object[] args) { Log(Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(Format(format, args)); }

        /// <summary>
        /// These drawing calls and Break do nothing in this stub, unlike Unity, where the lines
        /// show in the editor's Scene view and Break pauses the editor.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, UnityEngine.Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, UnityEngine.Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, UnityEngine.Color color) { }
        public static void Break() { }
    }
}
