using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The main menu (jobs B1-B5), scene changes (A12), the back key (A13), the framework and the window stack.
public class MenuTests {
    /// <summary>
    /// Hierarchy path of the instantiated portrait menu under its root's main panel; the tests
    /// append a child name, as in Menu + "_PlayButton".
    /// </summary>
    const string Menu = "MainMenuUI_Root/_mainPanel/MainMenuUI_portrait(Clone)/";

    static GameSession Boot(Action<GameSession> beforeStart = null) {
        GameSession game = new GameSession();
        if (beforeStart != null) beforeStart(game);
        game.Start();
        Assert.True(game.RunUntil(() => UnityEngine.Object.FindObjectOfType<MainMenuUI>() != null), game.Log);
        return game;
    }

    static GameObject Find(string path) { return PlayerHost.FindObject(path); }

    /// <summary>
    /// Counts non-overlapping occurrences by how far the text shrinks when every occurrence is
    /// removed. For example, with "ab ab" and "ab", the text goes from 5 to 1 characters, and (5 -
    /// 1) / 2 = 2. The part must not be empty, or the division is by zero.
    /// </summary>
    static int Count(string text, string part) { return (text.Length - text.Replace(part, "").Length) / part.Length; }

    // B1
    [Fact]
    public void MainMenuComesUpWithItsButtonsMusicAndWindowStack() {
        using (GameSession game = Boot()) {
            // A second of game time lets the menu's startup work, such as music and the version
            // request, reach the log before anything is checked.
            game.Do("wait 1");
            // A stack frame naming MainMenuUI in the log would mean an exception was thrown inside
            // the menu's code.
            Assert.DoesNotContain("at MainMenuUI", game.Log);
            Assert.Equal("MainMenu", SceneLoader.Instance.LastLoadedScene);
            Assert.True(Find(Menu + "_MainButtonParent").activeSelf);
            Assert.False(Find(Menu + "_DeprecatedButtonParent").activeSelf);
            Assert.True(Find(Menu + "_FacebookButton").activeSelf);
            Assert.Contains("PostEvent Music_Main", game.Log);
            Assert.Contains("/version/", game.Log);
            // WindowStackSetup loaded the window stack scene additively and removed itself.
            Assert.True(WindowStackController.IsReady);
            Assert.Null(Find("WindowStackSetup"));
            // A freshly shown menu has no windows on the game window stack.
            Assert.Equal(0, WindowStackController.Instance.GameWindowStack.Count);
        }
    }

    // B2
    [Fact]
    public void PlayShowsTheIntroThenLoadsTheCurrentArea() {
        using (GameSession game = Boot()) {
            game.Do("click " + Menu + "_PlayButton");
            // Do returns once the click has finished, but the area scene load needs further
            // frames, so this waits up to 20 seconds of game time for it.
            Assert.True(game.RunUntil(() => Application.loadedLevelName == "Area1", 20), game.Log);
            Assert.Contains("intro_video:started", game.Log);
            Assert.True(FocusManager.Instance.SeenIntro);
            Assert.Null(UnityEngine.Object.FindObjectOfType<MainMenuUI>());
        }
    }

    // B3
    [Fact]
    public void FacebookButtonSignsInAndThenHides() {
        using (GameSession game = Boot()) {
            game.Do("click " + Menu + "_FacebookButton");
            // Sign-in runs over several frames, and the button only hides after it succeeds, so
            // both conditions are awaited together.
            Assert.True(game.RunUntil(() => FB.IsLoggedIn && !Find(Menu + "_FacebookButton").activeSelf, 20), game.Log);
            Assert.Contains("main_menu:login_pressed", game.Log);
            Assert.Contains("/providers/facebook/", game.Log);
            Assert.False(Find(Menu + "_ReasonsToConnect").activeSelf);
        }
    }

    // B4: the device has no Google Play Games: the button stays and a second press tries again.
    [Fact]
    public void GooglePlayButtonStaysAndRetriesWhenSignInFails() {
        using (GameSession game = Boot()) {
            game.Do("click " + Menu + "_GooglePlayButton");
            game.Do("click " + Menu + "_GooglePlayButton");
            // Each failed attempt logs exactly one "sign-in failed" line, so a count of two shows
            // the second press really retried rather than being ignored.
            Assert.Equal(2, Count(game.Log, "sign-in failed"));
            Assert.True(Find(Menu + "_GooglePlayButton").activeSelf);
            Assert.False(SelfInstantiatingSingleton<GooglePlayHelper>.Instance.HasLoggedIntoPlay);
        }
    }

    // B5 (and A10's routing): the server no longer supports this version.
    [Fact]
    public void UnsupportedVersionShowsOnlyTheUpdateButtonWhichOpensTheStore() {
        // The minimum version is raised before the game starts, so the game's first version check
        // already finds this version unsupported.
        using (GameSession game = Boot(g => g.Server.SetMinimumVersion("999.0.0"))) {
            // The button swap happens only after the version check completes, which takes frames.
            Assert.True(game.RunUntil(() => Find(Menu + "_DeprecatedButtonParent").activeSelf, 10), game.Log);
            Assert.False(Find(Menu + "_MainButtonParent").activeSelf);
            game.Do("click " + Menu + "_UpdateGameButton");
            // Only the start of the opened store address is checked, not the id that follows it.
            Assert.Contains("Application.OpenURL https://play.google.com/store/apps/details?id=", game.Log);
        }
    }

    // A12: a scene change replaces the scene, keeps what is DontDestroyOnLoad, hands its data on.
    [Fact]
    public void SceneChangeKeepsPersistentObjectsAndHandsItsDataOn() {
        using (GameSession game = Boot()) {
            // These instances are captured before the reload so they can be compared by identity
            // once it finishes.
            MainMenuUI_Root oldRoot = MainMenuUI_Root.Instance;
            LoginManager login = LoginManager.Instance;
            BackButtonHandler back = BackButtonHandler.Instance;
            FromBootstrapExchangeData data = new FromBootstrapExchangeData();
            int loaded = 0, refused = 0;
            SceneLoader.Instance.DownloadAndLoadScene("MainMenu", data, true, () => loaded++);
            // The load begins within the call itself: the loading flag and the loading screen are
            // already there before any frame runs.
            Assert.True(SceneLoader.Instance.IsLoadingScene);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<LoadingScreenUI>());
            // Only one load at a time: a second request is refused and never calls back.
            SceneLoader.Instance.DownloadAndLoadScene("MainMenu", false, () => refused++);
            Assert.True(game.RunUntil(() => loaded == 1));
            // The extra second gives a wrongly accepted second load time to call back before
            // refused is checked.
            game.Do("wait 1");
            Assert.Equal(0, refused);
            Assert.False(SceneLoader.Instance.IsLoadingScene);
            Assert.Same(data, SceneLoader.Instance.LastLoadedSceneChangeData);
            // Unity's overloaded == reports a destroyed object as null, while Assert.Null would
            // only see the C# reference, which still exists.
            Assert.True(oldRoot == null);
            Assert.NotNull(MainMenuUI_Root.Instance);
            Assert.Same(login, LoginManager.Instance);
            Assert.Same(back, BackButtonHandler.Instance);
            Assert.Null(UnityEngine.Object.FindObjectOfType<LoadingScreenUI>());
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<MainMenuUI>());
            Assert.True(WindowStackController.IsReady);
        }
    }

    // [Dependency] singletons are ready before the singleton that needs them is made.
    [Fact]
    public void DependenciesLoadBeforeTheirSingletonAndWhenReadyRunsOnce() {
        using (GameSession game = Boot()) {
            // The root objects' order is read as the order they were made. A missing name has
            // index -1 and fails the >= 0 check, so it cannot pass by seeming to come first.
            List<string> order = PlayerHost.RootObjects().Select(o => o.name).ToList();
            foreach (string dependency in new[] { "BackendServices", "DataCacheManager", "SyncManager", "AnalyticManager", "IAPManager" })
                Assert.True(order.IndexOf(dependency) >= 0 && order.IndexOf(dependency) < order.IndexOf("LoginManager"), dependency);
            foreach (string dependency in new[] { "TutorialManager", "FacebookRequestManager", "MessageInboxManager" })
                Assert.True(order.IndexOf(dependency) >= 0 && order.IndexOf(dependency) < order.IndexOf("SyncManager"), dependency);

            // WhenReady before the singleton exists waits for its Ready; after Ready it runs at once.
            int before = 0, after = 0, loaded = 0;
            // This is registered before anything has loaded the window singleton, and the frame
            // that follows must not run it.
            DependableSingleton<LoginRequiredWindow>.WhenReady(() => before++);
            game.Frame();
            Assert.Equal(0, before);
            DependableSingleton<LoginRequiredWindow>.Load(() => loaded++);
            // Load makes the singleton ready, which fires both its own callback and the WhenReady
            // waiting since before.
            Assert.True(game.RunUntil(() => loaded == 1, 5));
            Assert.Equal(1, before);
            LoginRequiredWindow window = LoginRequiredWindow.Instance;
            // Once the singleton is ready, WhenReady and Load both call back within the call:
            // after becomes 1 and loaded becomes 2 without any frame.
            DependableSingleton<LoginRequiredWindow>.WhenReady(() => after++);
            DependableSingleton<LoginRequiredWindow>.Load(() => loaded++);
            Assert.Equal(1, after);
            Assert.Equal(2, loaded);
            Assert.Same(window, LoginRequiredWindow.Instance);
            // One more frame confirms the early WhenReady callback does not fire a second time.
            game.Frame();
            Assert.Equal(1, before);
        }
    }

    // Futures.When over success and failure, and the version check's future when the server is gone.
    [Fact]
    public void FuturesReportSuccessAndFailureToTheirWhenCallbacks() {
        Future<bool> a = new Future<bool>(), b = new Future<bool>();
        List<string> calls = new List<string>();
        // A combined condition fires only when its futures settle: a's success alone calls
        // nothing, and b's failure then calls "any failed" and "all done" in that order, never
        // "all ok".
        Futures.When(a, b).AllSuccessful(f => calls.Add("all ok")).AnyFailed(f => calls.Add("any failed")).AllComplete(f => calls.Add("all done"));
        a.Succeeded(true);
        Assert.Empty(calls);
        b.Failed();
        Assert.Equal(new[] { "any failed", "all done" }, calls);
        // A future that has already completed throws if it is completed again.
        Assert.Throws<InvalidOperationException>(() => b.Succeeded(true));

        Future<bool> c = new Future<bool>();
        bool value = false;
        // The callback receives the futures themselves; the value is read from the first one.
        Futures.When(c).AllSuccessful(f => value = f.First().Value);
        c.Succeeded(true);
        Assert.True(value);
        // Registering on a future that has already completed calls back at once.
        Futures.When(c).AllSuccessful(f => calls.Add("late"));
        Assert.Equal("late", calls.Last());
        // An any-condition runs once, whether its futures completed before registration or after.
        Future<bool> d = new Future<bool>(), e = new Future<bool>(), g = new Future<bool>(), h = new Future<bool>();
        d.Succeeded(true); e.Failed();
        int any = 0;
        // d and e are both done before this registration, yet AnyComplete runs only once. g and h
        // both succeed afterwards, yet AnySuccesful also runs only once, giving a total of 2.
        Futures.When(d, e).AnyComplete(f => any++);
        Futures.When(g, h).AnySuccesful(f => any++);
        g.Succeeded(true); h.Succeeded(true);
        Assert.Equal(2, any);

        using (GameSession game = Boot()) {
            game.Server.Dispose();
            Future<bool> supported = SupportedVersion.IsCurrentVersionSupported();
            Assert.True(game.RunUntil(() => supported.HasCompleted, 30), game.Log);
            Assert.True(supported.HasFailed);
        }
    }

    /// <summary>
    /// A minimal progress task: Start records its name in the shared list, and the test sets
    /// Progress, IsComplete and Failed by hand. Every task estimates one second.
    /// </summary>
    sealed class StepTask : IProgressTask {
        readonly List<string> _log;
        public StepTask(string name, bool parallel, List<string> log) { Name = name; CanRunInParallel = parallel; _log = log; IsWaitingToStart = true; }
        public string Name { get; private set; }
        public float Progress { get; set; }
        public float EstimatedTotalTime { get { return 1f; } }
        public bool IsComplete { get; set; }
        public bool IsWaitingToStart { get; private set; }
        public bool Failed { get; set; }
        public bool CanRunInParallel { get; private set; }
        public float StartTime { get; private set; }
        public float EndTime { get; private set; }
        public float InitializationTime { get { return 0f; } }
        public Color LabelColor { get { return Color.white; } }
        public void Start() { IsWaitingToStart = false; _log.Add(Name); }
    }

    // The progress monitor runs queued tasks one after another (parallel ones together) and reports progress.
    [Fact]
    public void ProgressTasksStartInOrderAndCompleteTheCollection() {
        using (GameSession game = Boot()) {
            List<string> started = new List<string>();
            StepTask first = new StepTask("first", false, started), second = new StepTask("second", false, started);
            StepTask third = new StepTask("third", true, started), fourth = new StepTask("fourth", true, started);
            ProgressMonitor monitor = ProgressMonitor.Instance;
            foreach (StepTask t in new[] { first, second, third, fourth }) monitor.EnqueueProgressTask(t);
            game.Frame();
            ProgressTaskCollection collection = monitor.ActiveTaskCollection;
            Assert.Equal(new[] { "first" }, started);
            first.Progress = 0.5f;
            // Four tasks of equal estimated time, with the first halfway done: 0.5 / 4 = 0.125,
            // compared to three decimals.
            Assert.Equal(0.125f, collection.Progress, 3);
            first.IsComplete = true;
            game.Frame();
            Assert.Equal(new[] { "first", "second" }, started);
            // A failed task lets the queue go on like a completed one. The two tasks that can run
            // in parallel then start together in the same frame.
            second.Failed = true;
            game.Frame();
            Assert.Equal(new[] { "first", "second", "third", "fourth" }, started);
            third.IsComplete = fourth.IsComplete = true;
            game.Frame();
            game.Frame();
            Assert.True(collection.IsComplete);
            Assert.Equal(1f, collection.Progress);
        }
    }

    // Windows stack with focus and blur, a button reaches its handler, windows close with their
    // transition from the top only.
    [Fact]
    public void WindowsStackWithFocusAndBlurAndCloseFromTheTop() {
        using (GameSession game = Boot()) {
            WindowStackController stacks = WindowStackController.Instance;
            int closed = 0, retried = 0;
            ConnectToFacebookUI.Show(() => closed++);
            LoginFailUI.Show(() => { }, () => retried++);
            game.Do("wait 1");
            ConnectToFacebookUI below = ConnectToFacebookUI.Instance;
            LoginFailUI top = LoginFailUI.Instance;
            Assert.Equal(2, stacks.GameWindowStack.Count);
            Assert.Same(top, stacks.GameWindowStack.Peek());
            Assert.True(stacks.GameWindowStack.IsFocused(top));
            Assert.Equal(140, top.WindowDepth());
            Assert.Equal(100, below.WindowDepth());
            Assert.Same(stacks._FocusedParent, top.transform.parent);
            Assert.Same(stacks._UnfocusedParent, below.transform.parent);
            Assert.Equal(18, below.gameObject.layer);
            Assert.True(stacks.GameWindowStack.IsBlurring);
            Assert.True(ClickCatcher.Instance.enabled);
            // The click command is given only the button's name, not its full hierarchy path.
            game.Do("click _RetryLoginButton");
            Assert.Equal(1, retried);

            // Only the top window may close, so closing the one below it is refused with
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => UIWindow<ConnectToFacebookUI>.CloseUIWindow());
            below.IsClosing = false;
            UIWindow<LoginFailUI>.CloseUIWindow();
            game.Do("wait 1");
            // After its close transition, the top window is inactive and no longer closing, and
            // the window below it moves to the focused parent and takes focus.
            Assert.False(top.gameObject.activeSelf);
            Assert.False(top.IsClosing);
            Assert.Same(stacks._FocusedParent, below.transform.parent);
            Assert.True(stacks.GameWindowStack.IsFocused(below));
            UIWindow<ConnectToFacebookUI>.CloseUIWindow();
            game.Do("wait 1");
            Assert.Equal(1, closed);
            Assert.Equal(0, stacks.GameWindowStack.Count);
            Assert.False(stacks.GameWindowStack.IsBlurring);
            Assert.False(ClickCatcher.Instance.enabled);
            // Closing it again throws, and it still opens afterwards.
            Assert.Throws<Exception>(() => UIWindow<ConnectToFacebookUI>.CloseUIWindow());
            ConnectToFacebookUI.Show(() => closed++);
            game.Do("wait 1");
            Assert.True(UIWindow<ConnectToFacebookUI>.IsUIWindowOpen());
        }
    }

    // A13: on the menu the back key asks to quit; that popup swallows it and its buttons reach
    // their handlers; a modal window that handles the key closes on it, shown with its labels before.
    [Fact]
    public void BackKeyOpensTheQuitPopupOrClosesTheTopWindow() {
        using (GameSession game = Boot()) {
            // On the menu, the first Escape opens the quit popup in its exit-game form. The second
            // Escape is taken by the popup, which stays open.
            game.Do("key Escape");
            Assert.True(UIWindow<LeaveGamePopUp>.IsUIWindowOpen());
            Assert.True(LeaveGamePopUp.Instance._exitGameRoot.activeSelf);
            Assert.False(LeaveGamePopUp.Instance._exitToMapRoot.activeSelf);
            game.Do("key Escape");
            Assert.True(UIWindow<LeaveGamePopUp>.IsUIWindowOpen());
            game.Do("click _cancelExitGameButton");
            Assert.False(UIWindow<LeaveGamePopUp>.IsUIWindowOpen());

            int closed = 0;
            NetworkErrorDialog.ShowWithMessageKey("INBOX_OFFLINE_MESSAGE", "OK", () => closed++);
            game.Do("wait 1");
            // The dump command writes the scene's objects and their component values to the log.
            // The last matching line shows the label's current text, which must be the localised
            // message.
            game.Do("dump");
            string dialog = game.Log.Split('\n').Last(l => l.Contains("NetworkErrorDialog/_MessageLabel"));
            Assert.Contains("UILabel.text=\"" + LocalisationController.Get("INBOX_OFFLINE_MESSAGE") + "\"", dialog);
            // Escape closes the modal dialog and runs its callback once, and the same key press
            // does not also open the quit popup.
            game.Do("key Escape");
            game.Do("wait 1");
            Assert.Equal(1, closed);
            Assert.False(UIWindow<NetworkErrorDialog>.IsUIWindowOpen());
            Assert.False(UIWindow<LeaveGamePopUp>.IsUIWindowOpen());

            game.Do("key Escape");
            game.Do("click _exitGameButton");
            // The exit button's quit request is recorded by the host rather than ending the test
            // process.
            Assert.True(PlayerHost.QuitRequested);
        }
    }
}
