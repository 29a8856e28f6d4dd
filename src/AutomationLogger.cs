/*
 * Writes TeamCity service messages to the Unity log, escaping each value first. It keeps a small
 * shared state. The stack holds open suite names. _currentTestName holds the running test. A
 * stopwatch times that test. The calls must nest in order: TestSuiteStarted, then TestStarted,
 * then output or errors, then TestFinished or TestIgnored, then TestSuiteFinished. Calls made out
 * of order throw InvalidOperationException.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Logs to be read by teamcity.
/// </summary>
public static class AutomationLogger
{
    /// <summary>
    /// Values index _automationMessages; Count has no entry there and only marks the number of
    /// levels.
    /// </summary>
    private enum eMessageLevel
    {
        Information,
        Warning,
        Error,
        Count,
    }
    
    private static string _currentTestName;
    
    /// <summary>
    /// Prefixes in the same order as eMessageLevel, so the cast enum value picks the matching text.
    /// </summary>
    private static string[] _automationMessages = new []
    {
        "Automation Information: ",
        "Automation Warning: ",
        "Automation Error: ",
    };
    
    /// <summary>
    /// A stack, so nested suites close in reverse order of opening.
    /// </summary>
    private static Stack<string> _testSuites = new Stack<string>();
    /// <summary>
    /// Shared by all tests. TestStarted starts it, and TestFinished or TestIgnored stops it, reads
    /// it and resets it.
    /// </summary>
    private static System.Diagnostics.Stopwatch _testStopwatch = new System.Diagnostics.Stopwatch();
    
    /// <summary>
    /// The bar is replaced first, so the bars added by the later replacements are not doubled. For
    /// example, "a'b" becomes "a|'b", and "[x]" becomes "|[x|]".
    /// </summary>
    private static string EscapeLogMessageForTeamcity(string message)
    {
        return message
           .Replace("|", "||")
           .Replace("'", "|'")
           .Replace("\n", "|n")
           .Replace("[", "|[")
           .Replace("]", "|]")
           .Replace("\x0085", "|x")
           .Replace("\u2029", "|p")
           .Replace("\u2028", "|l");
    }

	public static void LogAutomationInformation(string message)
	{
		
        string testInformation = string.Format("##teamcity[message text='{0}']", _automationMessages[(int)eMessageLevel.Information] + EscapeLogMessageForTeamcity(message));
        UnityEngine.Debug.Log(testInformation);
	}
    
    public static void LogAutomationWarning(string message)
    {
        UnityEngine.Debug.LogWarning(FormatAutomationWarningMessage(message));
    }
    
    public static void LogAutomationError(string message)
    {
		
        
        string testInformation = string.Format("##teamcity[message text='{0}' status='ERROR']", _automationMessages[(int)eMessageLevel.Error] + EscapeLogMessageForTeamcity(message));
        UnityEngine.Debug.LogError(testInformation);
	}
    
    /// <summary>
    /// Returns the text instead of logging it, so callers can pass it to another logger at a level
    /// of their choosing.
    /// </summary>
    public static string FormatAutomationWarningMessage(string message)
    {
        return string.Format("##teamcity[message text='{0}' status='WARNING']", _automationMessages[(int)eMessageLevel.Warning] + EscapeLogMessageForTeamcity(message));

    }
    
    public static void TestSuiteStarted(string suiteName)
    {
        _testSuites.Push(suiteName);
        string testInformation = string.Format("##teamcity[testSuiteStarted name='{0}']", EscapeLogMessageForTeamcity(suiteName));
        UnityEngine.Debug.Log(testInformation);
    }

    public static void TestSuiteFinished()
    {
        // A finish with no matching start throws instead of emitting an unbalanced message.
        if (_testSuites.Count == 0)
        {
            throw new System.InvalidOperationException("A test suite finished even though one hadn't been started.");
        }
        string testInformation = string.Format("##teamcity[testSuiteFinished name='{0}']", EscapeLogMessageForTeamcity(_testSuites.Pop()));
        UnityEngine.Debug.Log(testInformation);
    }

    public static void AllTestSuitesFinished()
    {
        UnityEngine.Debug.Log("##teamcity[allTestSuitesFinished]");
    }

    public static void TestStarted(string testName)
    {
        // A test must sit inside an open suite.
        if (_testSuites.Count == 0)
        {
            throw new System.InvalidOperationException("Can't start a test without calling TestSuiteStarted first.");
        }
        // _currentTestName is cleared by TestFinished and TestIgnored, so later output is not
        // attributed to a finished test.
        _currentTestName = testName;
        string testInformation = string.Format("##teamcity[testStarted name='{0}']",  EscapeLogMessageForTeamcity(testName));
        UnityEngine.Debug.Log(testInformation);
        // Not reset here; the reset happens when the test ends.
        _testStopwatch.Start();
    }

    public static void TestOutput(string testInformation)
    {
        // Output is only allowed while a test name is set.
        if (string.IsNullOrEmpty(_currentTestName))
        {
            throw new System.InvalidOperationException("Can't output from a test without calling TestStarted first.");
        }

        string message = string.Format("##teamcity[testStdOut name='{0}' out='{1}']", EscapeLogMessageForTeamcity(_currentTestName), EscapeLogMessageForTeamcity(testInformation));
        UnityEngine.Debug.Log(message);
    }

    public static void TestError(string testErrorInformation)
    {
        if (string.IsNullOrEmpty(_currentTestName))
        {
            throw new System.InvalidOperationException("Can't output from a test without calling TestStarted first.");
        }

        string message = string.Format("##teamcity[testStdErr name='{0}' out='{1}']", EscapeLogMessageForTeamcity(_currentTestName), EscapeLogMessageForTeamcity(testErrorInformation));
        UnityEngine.Debug.Log(message);
    }
    
    /// <summary>
    /// True between TestStarted and TestFinished or TestIgnored.
    /// </summary>
    public static bool IsCurrentlyInTest()
    {
        return !string.IsNullOrEmpty(_currentTestName);
    }

    /// <summary>
    /// Only builds the testFailed text; it neither logs it nor ends the test. When details is
    /// empty, the details attribute is omitted.
    /// </summary>
    public static string GetTestFailedMessage(string failureInformation, string details = "")
    {
        if (string.IsNullOrEmpty(_currentTestName))
        {
            throw new System.InvalidOperationException("Can't output from a test without calling TestStarted first.");
        }

        string message = string.Empty;

        if (details != string.Empty)
        {
            message = string.Format("##teamcity[testFailed name='{0}' message='{1}' details='{2}']", EscapeLogMessageForTeamcity(_currentTestName), EscapeLogMessageForTeamcity(failureInformation), EscapeLogMessageForTeamcity(details));
        }
        else
        {
            message = string.Format("##teamcity[testFailed name='{0}' message='{1}']", EscapeLogMessageForTeamcity(_currentTestName), EscapeLogMessageForTeamcity(failureInformation));
        }

        return message;
    }

    public static void TestFinished()
    {
        if (string.IsNullOrEmpty(_currentTestName))
        {
            throw new System.InvalidOperationException("Can't output from a test without calling TestStarted first.");
        }

        _testStopwatch.Stop();

        // Duration is the elapsed stopwatch time in whole milliseconds.
        string message = string.Format("##teamcity[testFinished name='{0}' duration='{1}']", EscapeLogMessageForTeamcity(_currentTestName), _testStopwatch.ElapsedMilliseconds);
        UnityEngine.Debug.Log(message);
        _testStopwatch.Reset();
        _currentTestName = null;
    }

    public static void TestIgnored(string message)
    {
        if (string.IsNullOrEmpty(_currentTestName))
        {
            throw new System.InvalidOperationException("Can't output from a test without calling TestStarted first.");
        }

        _testStopwatch.Stop();

        // A null message is logged as empty.
        Debug.Log(string.Format("##teamcity[testIgnored name='{0}' message='{1}']", EscapeLogMessageForTeamcity(_currentTestName), EscapeLogMessageForTeamcity(message ?? string.Empty)));
        // A testFinished follows the testIgnored, so TeamCity sees the test closed.
        Debug.Log(string.Format("##teamcity[testFinished name='{0}' duration='{1}']", EscapeLogMessageForTeamcity(_currentTestName), _testStopwatch.ElapsedMilliseconds));
        _testStopwatch.Reset();
        _currentTestName = null;
    }
}
