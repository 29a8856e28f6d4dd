/*
 * Exercises the game's backend layer end to end against a local server started by each
 * GameSession, driving frames with RunUntil and reading the session log for the HTTP lines the
 * server wrote. Boot, Login and Send are shared helpers: Boot waits for the main menu, Login runs
 * the Facebook sign-in through LoginManager, and Send pushes one raw request through
 * BackendServices. Every test boots first, and tests that need the server's user data log in
 * before sending. State lives in singletons and the data folder, so tests that reopen a
 * GameSession on the same DataPath check what was persisted from the earlier run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Backend pipeline, login, version check, sync and save on the server stand-in (jobs A8, A10, B5, J1-J2, N2-N5).</summary>
public class ServerTests {
    /// <summary>
    /// Starts the session and runs frames until the MainMenu scene is loaded, failing with the
    /// session log as the message. It returns the same session so it can wrap a constructor inside
    /// a using.
    /// </summary>
    internal static GameSession Boot(GameSession game) {
        game.Start();
        Assert.True(game.RunUntil(() => Application.loadedLevelName == "MainMenu"), game.Log);
        return game;
    }

    /// <summary>
    /// Subscribes to both login outcomes on the LoginManager singleton, starts the Facebook login
    /// and waits up to 30 for either one. It then asserts that success was the outcome. The
    /// handlers stay attached for the rest of the session.
    /// </summary>
    internal static void Login(GameSession game) {
        bool ok = false, fail = false;
        LoginManager.Instance.OnLoginSuccess += () => ok = true;
        LoginManager.Instance.OnLoginFail += () => fail = true;
        LoginManager.Instance.PerformFacebookLogin();
        Assert.True(game.RunUntil(() => ok || fail, 30) && ok, game.Log);
    }

    /// <summary>
    /// Sends one request with RequiresLogin off, so it goes out even before sign-in. It returns
    /// null on success or the ServiceReturnError from the failure callback. When order is given,
    /// the path is appended on either outcome, which records the order in which answers arrived.
    /// </summary>
    static ServiceReturnError? Send(GameSession game, string path, HttpMethod method, object body = null, string queue = null, List<string> order = null) {
        ServiceReturnError? result = null;
        bool done = false;
        var request = new JsonServiceRequest(ServicesConfig.Instance.GetMatch3ServerURL(), path, method, false) { RequiresLogin = false, SerializableDataObject = body, Queue = queue };
        request.SuccessCallback = o => { done = true; if (order != null) order.Add(path); };
        request.FailureCallback = (e, r) => { done = true; result = e; if (order != null) order.Add(path); };
        BackendServices.Instance.InstantBackendRequest(request);
        // Only unqueued requests are awaited here; for a named queue the caller waits on the order
        // list instead, so several requests can be in flight on the queue at once.
        if (queue == null) Assert.True(game.RunUntil(() => done, 10));
        return result;
    }

    [Fact]
    public void StatusCodesMapToServiceErrorsAndNamedQueuesRunInOrder() {
        using (var game = Boot(new GameSession())) {
            // A supported version check succeeds, so no error comes back.
            Assert.Null(Send(game, "version/android/1.0.0/supported", HttpMethod.GET));
            Assert.Equal(ServiceReturnError.ServerNotFound, Send(game, "no/such/route", HttpMethod.GET));
            // Map requires a signed-in user, so before Login it fails as Unauthorized.
            Assert.Equal(ServiceReturnError.Unauthorized, Send(game, "map", HttpMethod.GET));
            Assert.Equal(ServiceReturnError.InvalidReceipt, Send(game, "receiptvalidation/", HttpMethod.POST, new Dictionary<string, object> { { "purchaseToken", "forged" } }));
            Login(game);
            // The identity was already registered by Login, so a second register is refused as
            // Conflict.
            Assert.Equal(ServiceReturnError.Conflict, Send(game, "user/register", HttpMethod.PUT, "again"));
            // With reachability set to NotReachable, the request fails as Offline. Reachability is
            // restored right after so the queue checks below can reach the server.
            Application.internetReachability = NetworkReachability.NotReachable;
            Assert.Equal(ServiceReturnError.Offline, Send(game, "map", HttpMethod.GET));
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

            // A failed head of a named queue still lets the next one go; answers come in the order sent.
            var order = new List<string>();
            // All three go on queue "q". The first fails as ServerNotFound, yet the two after it
            // still complete.
            foreach (string path in new[] { "no/such/route", "user/rewards", "map" }) Send(game, path, HttpMethod.GET, null, "q", order);
            Assert.True(game.RunUntil(() => order.Count == 3, 10));
            Assert.Equal(new[] { "no/such/route", "user/rewards", "map" }, order);
        }
    }

    [Fact]
    public void QueuedRequestsWaitForLoginAndRetryUntilDelivered() {
        using (var game = Boot(new GameSession())) {
            // Sent before any login, so the map update must wait in the backend's pending
            // requests.
            Match3.MapServerProgress.Instance.UpdateMapProgressOnServer("005");
            // The condition never holds, so this simply runs frames for the whole timeout of 2.
            game.RunUntil(() => false, 2);
            Assert.True(BackendServices.Instance.HasPendingRequests());
            Assert.DoesNotContain("POST /map", game.Log);
            Login(game);
            // Once logged in, the held update is sent and the server answers 204.
            Assert.True(game.RunUntil(() => game.Log.Contains("POST /map -> 204"), 30));

            // While offline, the new update cannot be delivered, so the drain callback must not
            // fire in the 3 run below.
            Application.internetReachability = NetworkReachability.NotReachable;
            Match3.MapServerProgress.Instance.UpdateMapProgressOnServer("007");
            bool drained = false;
            BackendServices.Instance.CallbackOnceAllRequestsProcessed(() => drained = true);
            game.RunUntil(() => false, 3);
            Assert.False(drained);
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            // After reachability returns, the retry goes through and the drain callback fires.
            Assert.True(game.RunUntil(() => drained, 60), game.Log);
            string level = null;
            Match3.MapServerProgress.Instance.GetMapProgressOnServer(l => level = l);
            Assert.True(game.RunUntil(() => level != null, 10));
            // Reading back from the server shows the value delivered after the offline spell.
            Assert.Equal("007", level);

            // A session the server no longer knows answers 401: the identity registers again and the retry is delivered.
            PlayerData.Instance.IdentityGameSessionToken = "expired";
            // With a token the server rejects, the update first gets 401. Draining succeeds only
            // if a new session token replaces "expired", as the last assert checks.
            Match3.MapServerProgress.Instance.UpdateMapProgressOnServer("009");
            drained = false;
            BackendServices.Instance.CallbackOnceAllRequestsProcessed(() => drained = true);
            Assert.True(game.RunUntil(() => drained, 60), game.Log);
            Assert.NotEqual("expired", PlayerData.Instance.IdentityGameSessionToken);
        }
    }

    [Fact]
    public void LoginRaisesStartProgressAndSuccessAndStoresTheIdentity() {
        using (var game = Boot(new GameSession())) {
            var events = new List<string>();
            var progress = new List<float>();
            LoginManager.Instance.OnLoginStart += () => events.Add("start");
            LoginManager.Instance.OnProgressUpdate += () => progress.Add(LoginManager.Instance.GetLoginProgress());
            LoginManager.Instance.OnLoginSuccess += () => events.Add("success");
            Login(game);
            // Exactly one start and one success event, in that order.
            Assert.Equal(new[] { "start", "success" }, events);
            Assert.Equal(1f, progress.Last());
            // Sorting equals the original list, so progress never went down while logging in; it
            // ended at 1.
            Assert.Equal(progress.OrderBy(p => p), progress);
            Assert.True(LoginManager.Instance.IsLoggedIn && LoginManager.Instance.HasCompletedIdentityRegistration);
            // The Facebook user id the test login is expected to produce.
            Assert.Equal("100000000000001", PlayerData.Instance.FacebookUserId);
            Assert.False(string.IsNullOrEmpty(PlayerData.Instance.IdentityGameUserId));
            Assert.Contains("PUT /user/register -> 201", game.Log);
        }
    }

    [Fact]
    public void LoginFailsWhenFacebookOrTheIdentityServerFails() {
        using (var game = Boot(new GameSession())) {
            int fails = 0, successes = 0;
            LoginManager.Instance.OnLoginFail += () => fails++;
            LoginManager.Instance.OnLoginSuccess += () => successes++;
            // This variable makes the Facebook step fail. The finally clears it even if the wait
            // fails, so later sessions log in normally.
            Environment.SetEnvironmentVariable("FACEBOOK_USER_ID", "nobody");
            try {
                LoginManager.Instance.PerformFacebookLogin();
                Assert.True(game.RunUntil(() => fails > 0, 10));
            } finally {
                Environment.SetEnvironmentVariable("FACEBOOK_USER_ID", null);
            }
            Assert.True(LoginManager.Instance.HasLoginErrorOccurred);
            Assert.Contains("Facebook login failed", game.Log);
            // Reset so the next wait counts only the failure caused by the retry.
            fails = 0;
            // Retry from the failure window, with the identity server unreachable.
            Assert.True(game.RunUntil(() => UIWindow<LoginFailUI>.IsUIWindowOpen(), 5));
            // Points the game server at a loopback port where the identity registration cannot
            // succeed, so the retry gets past Facebook and fails at registration.
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:9/");
            game.Do("click _RetryLoginButton");
            Assert.True(game.RunUntil(() => fails > 0, 20), game.Log);
            Assert.Equal(0, successes);
            Assert.False(LoginManager.Instance.IsLoggedIn);
            Assert.Contains("Identity registration failed", game.Log);
        }
    }

    [Fact]
    public void FacebookButtonOnTheMainMenuSignsInAndShowsTheSuccessWindow() {
        using (var game = Boot(new GameSession())) {
            game.Do("click _FacebookButton");
            Assert.True(game.RunUntil(() => LoginManager.Instance.IsLoggedIn && UIWindow<LoginSuccessUI>.IsUIWindowOpen(), 30), game.Log);
            // Signing in from the button also fetches stage data from the server.
            Assert.Contains("GET /stage -> 200", game.Log);
        }
    }

    [Fact]
    public void KeptFacebookSessionSignsInAtBootAndGoesToTheMap() {
        string data;
        using (var game = Boot(new GameSession())) {
            Login(game);
            // Keeps the data folder so the next session reuses the stored Facebook session.
            data = game.DataPath;
        }
        using (var game = new GameSession(data)) { // the next run on the same device
            game.Start();
            Assert.True(game.RunUntil(() => Application.loadedLevelName == "Area1", 60), game.Log);
            Assert.True(LoginManager.Instance.IsLoggedIn);
            // The kept session skips the main menu entirely and goes straight to Area1.
            Assert.DoesNotContain("loading scene MainMenu", game.Log);
        }
    }

    [Fact]
    public void UnsupportedVersionShowsTheUpdateButtonWhichOpensTheStore() {
        using (var game = new GameSession()) {
            // Set before Boot so that the version check run during boot already sees the minimum
            // as unmet.
            game.Server.SetMinimumVersion("99.0");
            Boot(game);
            Assert.True(game.RunUntil(() => PlayerHost.FindObject("_DeprecatedButtonParent").activeSelf, 5));
            Assert.False(PlayerHost.FindObject("_MainButtonParent").activeSelf);
            game.Do("click _UpdateGameButton");
            // The update button opens the Play Store page of the app.
            Assert.Contains("Application.OpenURL https://play.google.com/store/apps/details", game.Log);
        }
    }

    [Fact]
    public void SyncBringsFriendsTheirMapProgressAndTheSavedScoresBack() {
        string serverDir;
        using (var game = Boot(new GameSession())) {
            Login(game);
            // Sorted by name because the friend cache's ordering is not relied on.
            Assert.Equal(new[] { "Friend One", "Friend Two" }, DataCacheManager.Instance.FriendData.Values.Select(f => f.Name).OrderBy(n => n));
            List<Match3.MapServerProgress.Progress> progress = null;
            Match3.MapServerProgress.Instance.GetFriendsProgress(p => progress = p, false);
            Assert.True(game.RunUntil(() => progress != null, 10));
            // The second friend's map progress comes back from the server as level 004.
            Assert.Equal("004", progress.Single(p => p.FacebookID == "100000000000002").Value);

            // Registering the score queues an upload. Waiting for the drain ensures it reached the
            // server before the folder is reused.
            PlayerData.Instance.RegisterNewScore(new Stage("001", 7300, 3), true);
            bool drained = false;
            BackendServices.Instance.CallbackOnceAllRequestsProcessed(() => drained = true);
            Assert.True(game.RunUntil(() => drained, 20));
            serverDir = Path.Combine(game.DataPath, "server");
        }
        // Another device (fresh data folder), same server: signing in brings the score and stars back.
        using (var game = new GameSession()) {
            // The session's own server is disposed, and a new one is started on the saved folder.
            // GAME_SERVER_URL points the game at it, so this fresh device sees the first device's
            // data.
            game.Server.Dispose();
            using (GameServer server = GameServer.Start(serverDir)) {
                Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.BaseUrl);
                Boot(game);
                // Nothing is stored locally before sign-in; the score arrives only through Login's
                // sync.
                Assert.False(PlayerData.Instance.LevelScores.ContainsKey("001"));
                Login(game);
                Assert.Equal(7300, PlayerData.Instance.LevelScores["001"]);
                Assert.Equal(3, PlayerData.Instance.LevelStars["001"]);
            }
        }
    }

    [Fact]
    public void SyncRaisesALowerLocalScoreAndStarsToTheServers() {
        using (var game = Boot(new GameSession())) {
            Login(game);
            PlayerData.Instance.RegisterNewScore(new Stage("001", 7300, 3), true);
            bool drained = false;
            BackendServices.Instance.CallbackOnceAllRequestsProcessed(() => drained = true);
            // Waits for both the upload drain and no active sync, so the SyncComplete seen below
            // can only come from the explicit PerformSync.
            Assert.True(game.RunUntil(() => drained && SyncManager.Instance.CurrentSyncStatus != SyncManager.SyncStatus.SYNC_ACTIVE, 20));
            // As if the level was played worse on this device before signing in.
            PlayerData.Instance.LevelScores["001"] = 100;
            PlayerData.Instance.LevelStars["001"] = 1;
            bool synced = false;
            SyncManager.Instance.SyncComplete += () => synced = true;
            SyncManager.Instance.PerformSync();
            Assert.True(game.RunUntil(() => synced, 20), game.Log);
            // After the sync the higher server values replace the lower local ones.
            Assert.Equal(7300, PlayerData.Instance.LevelScores["001"]);
            Assert.Equal(3, PlayerData.Instance.LevelStars["001"]);
        }
    }

    [Fact]
    public void FriendsCachedOnDiskAreThereBeforeTheNextLogin() {
        string data;
        using (var game = Boot(new GameSession())) {
            Login(game);
            // Only the Facebook session ends, so the next boot is not logged in but still has the
            // friend cache on disk.
            FB.Logout(); // the device's Facebook session ends; the cache stays
            data = game.DataPath;
        }
        using (var game = Boot(new GameSession(data))) {
            Assert.False(LoginManager.Instance.IsLoggedIn);
            // The second friend's id is present from the disk cache without any login.
            Assert.Contains("100000000000002", DataCacheManager.Instance.FriendData.Keys);
        }
    }

    [Fact]
    public void CanvasSessionStartsWithATokenFromTheServer() {
        using (var game = Boot(new GameSession())) {
            Login(game);
            string session = null;
            BackendServices.Instance.CreateNewCanvasSession(s => session = s);
            Assert.True(game.RunUntil(() => session != null, 10));
            // The canvas session token is 32 lowercase hex characters returned by the server.
            Assert.Matches("^[0-9a-f]{32}$", session);
            Assert.Contains("POST /facebook/canvas/start -> 200", game.Log);
        }
    }
}
