// Stand-in for the GameAnalytics SDK (GA namespace, GA_Settings, GA_Error; SDK not available here): events are logged, nothing is sent.
using UnityEngine;

/// <summary>The SDK's settings asset.</summary>
public class GA_Settings : ScriptableObject {
}

public class GA_Error {
    public enum SeverityType {
        critical,
        error,
        warning,
        info,
        debug
    }
}

namespace GA {
    public static class SettingsGA {
        public static string Build;
        public static string CustomArea { get; private set; }

        public static void SetCustomArea(string customArea) {
            CustomArea = customArea;
            Debug.Log("[GameAnalytics stand-in] area " + customArea);
        }
    }

    public static class API {
        public static readonly DesignEvents Design = new DesignEvents();
        public static readonly BusinessEvents Business = new BusinessEvents();
        public static readonly ErrorEvents Error = new ErrorEvents();
    }

    public class DesignEvents {
        /// <summary>
        /// Every event method here only writes to the Unity log; the real GameAnalytics SDK queues
        /// events and sends them to its service.
        /// </summary>
        public void NewEvent(string eventName) {
            Debug.Log("[GameAnalytics stand-in] design " + eventName + " (not sent: no analytics service)");
        }

        public void NewEvent(string eventName, float eventValue) {
            Debug.Log("[GameAnalytics stand-in] design " + eventName + " = " + eventValue + " (not sent: no analytics service)");
        }
    }

    public class BusinessEvents {
        public void NewEvent(string eventName, string currency, int amount) {
            Debug.Log("[GameAnalytics stand-in] business " + eventName + " " + amount + " " + currency + " (not sent: no analytics service)");
        }
    }

    public class ErrorEvents {
        public void NewEvent(GA_Error.SeverityType severity, string message) {
            Debug.Log("[GameAnalytics stand-in] error " + severity + ": " + message + " (not sent: no analytics service)");
        }
    }
}
