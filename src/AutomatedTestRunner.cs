using UnityEngine;

/// <summary>
/// Runs a scene's automated tests one after another. The runner's scene is a QA entry scene, so the
/// runner first boots the game as the device does (build scene 0, which ends in the main menu);
/// once the main menu is up and the debug output server is too (tools read the run through it),
/// StartTest(0) runs, and each TestComplete starts the next test on the following Update. After
/// the last test the run is reported finished and the application quits. The runner's object
/// survives the scene loads the tests make.
/// </summary>
public abstract class AutomatedTestRunner : MonoBehaviour
{
    /// <summary>
    /// When true the runner logs a suite for itself and a test per index; runners whose tests log
    /// their own suites turn it off.
    /// </summary>
    protected bool logNewTest = true;

    int _currentTest = -1;
    bool _startNextTest = false;
    bool _allTestsDone = false;
    bool _booted = false;
    Application.LogCallback _logCallback;

    protected abstract int TestCount { get; }

    protected abstract string GetNameForTestIndex(int testIndex);

    protected abstract void StartTest(int testIndex);

    /// <summary>
    /// Receives every log message during the run; null for none.
    /// </summary>
    protected virtual Application.LogCallback LogCallback
    {
        get { return null; }
    }

    protected virtual void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    protected virtual void Start()
    {
        _logCallback = LogCallback;
        if (_logCallback != null)
        {
            Application.logMessageReceived += _logCallback;
        }
        if (logNewTest)
        {
            AutomationLogger.TestSuiteStarted(GetType().Name);
        }
        Application.LoadLevel(0);
    }

    void OnLevelWasLoaded(int level)
    {
        // The boot hands over to the main menu once the game's singletons are up.
        if (_currentTest < 0 && !_booted && Application.loadedLevelName == "MainMenu")
        {
            _booted = true;
            DependableSingleton<DebugOutputServer>.Load(() => _startNextTest = true);
        }
    }

    protected virtual void Update()
    {
        if (!_startNextTest || _allTestsDone)
        {
            return;
        }
        _startNextTest = false;
        _currentTest++;
        if (_currentTest >= TestCount)
        {
            AllTestsComplete();
            return;
        }
        if (logNewTest)
        {
            AutomationLogger.TestStarted(GetNameForTestIndex(_currentTest));
        }
        StartTest(_currentTest);
    }

    /// <summary>
    /// Ends the running test; the next one starts on the next Update. Calls made after the last
    /// test, or before the next test has started, are ignored.
    /// </summary>
    protected void TestComplete()
    {
        if (_allTestsDone || _startNextTest || _currentTest < 0)
        {
            return;
        }
        if (logNewTest)
        {
            AutomationLogger.TestFinished();
        }
        _startNextTest = true;
    }

    void AllTestsComplete()
    {
        _allTestsDone = true;
        if (logNewTest)
        {
            AutomationLogger.TestSuiteFinished();
        }
        AutomationLogger.AllTestSuitesFinished();
        Application.Quit();
    }

    protected virtual void OnDestroy()
    {
        if (_logCallback != null)
        {
            Application.logMessageReceived -= _logCallback;
            _logCallback = null;
        }
    }
}
