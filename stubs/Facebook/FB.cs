// Stand-in for the Facebook Unity SDK's FB entry point (SDK not available here): a local test user and a local graph.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public delegate void FacebookDelegate(FBResult result);
public delegate void InitDelegate();
public delegate void HideUnityDelegate(bool isUnityShown);

/// <summary>
/// What a Facebook call answers: Text is the JSON reply, Error is null on success.
/// </summary>
public class FBResult {
    public FBResult(string text, string error = null) {
        Text = text;
        Error = error;
    }

    public string Text { get; private set; }
    public string Error { get; private set; }
}

/// <summary>
/// Init completes, Login signs in the local test user of the graph file (see FacebookLocalGraph),
/// API answers from that graph, AppRequest and Feed are recorded in it and logged as sent (an
/// app_non_users request with no recipients goes to the friends who do not play).
/// Every callback runs on a later frame, as the SDK's do. The session is kept on the device (a file
/// in the data folder): FB.Init restores it, FB.Logout clears it.
/// </summary>
public static class FB {
    static bool _loggedIn;

    public static bool IsInitialized { get; private set; }

    public static bool IsLoggedIn { get { return _loggedIn; } }

    public static string UserId { get { return _loggedIn ? FacebookLocalGraph.MyId : ""; } }

    public static string AccessToken { get { return _loggedIn ? FacebookLocalGraph.AccessToken : ""; } }

    static string SessionFile { get { return Path.Combine(Application.persistentDataPath, "facebook_session"); } }

    public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null) {
        FacebookLocalGraph.Load();
        _loggedIn = File.Exists(SessionFile) && FacebookLocalGraph.SignIn(File.ReadAllText(SessionFile));
        IsInitialized = true;
        Debug.Log("[Facebook stand-in] FB.Init complete");
        if (onInitComplete != null) {
            SdkCallbacks.Post(() => onInitComplete());
        }
    }

    public static void Login(string scope = "", FacebookDelegate callback = null) {
        FacebookLocalGraph.Load();
        FBResult result;
        if (!FacebookLocalGraph.SignIn()) {
            result = Fail("no such test user in the local graph file " + FacebookLocalGraph.FilePath);
        } else {
            _loggedIn = true;
            File.WriteAllText(SessionFile, FacebookLocalGraph.MyId);
            FacebookLocalGraph.Grant(scope);
            Debug.Log("[Facebook stand-in] FB.Login signed in test user " + FacebookLocalGraph.MyId + " (scope: " + scope + ")");
            result = new FBResult(MiniJSON.Json.Serialize(new Dictionary<string, object> {
                { "is_logged_in", true }, { "user_id", FacebookLocalGraph.MyId }, { "access_token", FacebookLocalGraph.AccessToken }
            }));
        }
        Answer(callback, result);
    }

    public static void Logout() {
        _loggedIn = false;
        File.Delete(SessionFile);
        Debug.Log("[Facebook stand-in] FB.Logout");
    }

    /// <summary>
    /// method is the caller's HTTP method enum (GET, POST, DELETE...); only its name is read.
    /// </summary>
    public static void API(string query, Enum method, FacebookDelegate callback = null, Dictionary<string, string> formData = null) {
        FBResult result;
        if (!_loggedIn) {
            result = Fail("not logged in");
        } else {
            string error;
            string text = FacebookLocalGraph.Answer(query, method.ToString().ToUpperInvariant(), formData, out error);
            result = error == null ? new FBResult(text) : Fail(error);
        }
        Answer(callback, result);
    }

    public static void AppRequest(string message, string[] to = null, List<object> filters = null, string[] excludeIds = null,
        int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null) {
        FBResult result;
        if ((to == null || to.Length == 0) && filters != null && filters.Contains("app_non_users")) {
            // The user picks the recipients in the dialog: here, every friend who does not play the game.
            to = FacebookLocalGraph.NonUserFriends();
        }
        if (!_loggedIn) {
            result = Fail("not logged in");
        } else if (to == null || to.Length == 0) {
            // Nobody to pick in the dialog: it closes without sending.
            Debug.Log("[Facebook stand-in] FB.AppRequest \"" + title + "\"" + (filters == null ? "" : " for " + string.Join(",", filters)) + " has no recipients: dialog cancelled");
            result = new FBResult("{\"cancelled\":true}");
        } else {
            string requestId = FacebookLocalGraph.AddAppRequest(to, message, title, data);
            Debug.Log("[Facebook stand-in] FB.AppRequest sent request " + requestId + " \"" + title + "\" to " + string.Join(",", to) + " data " + data);
            List<object> toList = new List<object>(to);
            result = new FBResult(MiniJSON.Json.Serialize(new Dictionary<string, object> { { "request", requestId }, { "to", toList } }));
        }
        Answer(callback, result);
    }

    public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "",
        string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "",
        Dictionary<string, string[]> properties = null, FacebookDelegate callback = null) {
        FBResult result;
        if (!_loggedIn) {
            result = Fail("not logged in");
        } else {
            string postId = FacebookLocalGraph.AddFeedPost(toId, link, linkName, linkCaption, linkDescription, picture);
            Debug.Log("[Facebook stand-in] FB.Feed posted " + postId + " to " + (string.IsNullOrEmpty(toId) ? "me" : toId) + ": \"" + linkName + "\"");
            result = new FBResult("{\"post_id\":\"" + postId + "\"}");
        }
        Answer(callback, result);
    }

    static FBResult Fail(string message) {
        Debug.LogWarning("[Facebook stand-in] " + message);
        return new FBResult(MiniJSON.Json.Serialize(new Dictionary<string, object> {
            { "error", new Dictionary<string, object> { { "message", message } } }
        }), message);
    }

    static void Answer(FacebookDelegate callback, FBResult result) {
        if (callback != null) {
            SdkCallbacks.Post(() => callback(result));
        }
    }
}
