using UnityEngine;

namespace QAAutomation.Helpers
{
    /// <summary>
    /// Turns the log seen during an automated run into build-server test results: an error or an
    /// exception logged while a test is running fails that test.
    /// </summary>
    public static class AutomationHelper
    {
        public static void HandleLog(string logString, string stackTrace, LogType type)
        {
            if (type != LogType.Error && type != LogType.Exception)
            {
                return;
            }
            if (!AutomationLogger.IsCurrentlyInTest())
            {
                return;
            }
            // Logged as a plain message, so this line does not come back here as another error.
            UnityEngine.Debug.Log(AutomationLogger.GetTestFailedMessage(logString, stackTrace ?? string.Empty));
        }
    }
}
