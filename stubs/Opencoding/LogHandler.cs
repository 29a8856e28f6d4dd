// Stand-in for the Opencoding log history's LogHandler (library not available here).
using System;
using System.Collections.Generic;

namespace Opencoding.LogHistory {

    /// <summary>
    /// Passes each engine log message to the registered callbacks, which take (string, string, LogType)
    /// like the engine's log callback.
    /// </summary>
    public static class LogHandler {
        static readonly List<Delegate> _callbacks = new List<Delegate>();

        public static void RegisterLogCallback(Delegate callback) {
            lock (_callbacks) {
                // Subscribed again on each registration, in case the engine's list was reset since.
                UnityEngine.Application.logMessageReceived -= HandleLog;
                UnityEngine.Application.logMessageReceived += HandleLog;
                _callbacks.Add(callback);
            }
        }

        static void HandleLog(string message, string stackTrace, UnityEngine.LogType logType) {
            Delegate[] callbacks;
            lock (_callbacks) {
                callbacks = _callbacks.ToArray();
            }
            foreach (Delegate callback in callbacks) {
                callback.DynamicInvoke(message, stackTrace, logType);
            }
        }
    }
}
