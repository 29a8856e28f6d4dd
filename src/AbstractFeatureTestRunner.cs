/*
 * Runs a list of test-feature component types one at a time on this object, with subclasses
 * filling features in their constructors. StartTest adds the component for the given index and
 * starts its RunTests coroutine. Update checks the active feature every frame and, once it reports
 * Finished, starts a coroutine that waits five end-of-frame yields before calling TestComplete.
 * While one such wait is pending, the _testCompleting flag makes any later coroutine exit at once.
 */
using UnityEngine;
using System.Collections.Generic;
using QAAutomation;
using QAAutomation.Helpers;

public abstract class AbstractFeatureTestRunner : AutomatedTestRunner
{
    ITestFeature feature;
    protected List<System.Type> features;
    bool _testCompleting = false;

    public AbstractFeatureTestRunner()
    {
        logNewTest = false;
    }

    System.Collections.IEnumerator _testComplete()
    {
        if (!_testCompleting)
        {
            _testCompleting = true;
            //yielding helper continues to produce WaitForEndOfFrame, so need to wait for few frames
            for (int i = 0; i < 5; i++)
                yield return new WaitForEndOfFrame();

            TestComplete();
            // Cleared after TestComplete so a later finished feature can start its own completion.
            _testCompleting = false;
        }
    }

    protected override void Update()
    {
        base.Update();
        if (feature != null)
        {
            if (feature.Finished)
            {
                StartCoroutine(_testComplete());
            }
        }
    }

    protected override string GetNameForTestIndex(int testIndex)
    {
        return features[testIndex].Name;
    }

    protected override int TestCount
    {
        get { return features.Count; }
    }

    protected override void StartTest(int testIndex)
    {
        System.Type type = features[testIndex];
        gameObject.AddComponent(type);
        // GetComponent returns the component just added; the cast throws InvalidCastException if
        // the listed type does not implement ITestFeature.
        feature = (ITestFeature)gameObject.GetComponent(type);
        StartCoroutine(feature.RunTests());
    }

    protected override Application.LogCallback LogCallback
    {
        get { return HandleLog; }
    }

    private void HandleLog(string logString, string stackTrace, LogType type)
    {
        if (type == LogType.Exception || type == LogType.Error)
        {
            try
            {
            }
            catch (System.Exception) { SingletonBehaviour<DebugOutputServer>.Instance.LogMessage(AutomationLogger.FormatAutomationWarningMessage("A exception or error has occured, and a problem occurred publishing to S3"), null, LogType.Error); }
        }
        // Every log entry, of any level, is also forwarded to AutomationHelper.HandleLog.
        AutomationHelper.HandleLog(logString, stackTrace, type);
    }
}
