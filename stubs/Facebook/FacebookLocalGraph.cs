// Stand-in for the Facebook Graph API behind the Facebook Unity SDK (service not available here): a small local graph.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The graph is read from a JSON file: the path in the environment variable FACEBOOK_GRAPH_FILE, else
/// Assets/StreamingAssets/Stubs/facebook_graph.json. It holds "me" (the test user), "friends",
/// "permissions" (name -> 1/0), "apprequests" (pending requests, each with id, from, to, data,
/// message) and "access_token". App requests and feed posts made in this run are added to it
/// (in memory only). FB.Login signs in the user named by the environment variable
/// FACEBOOK_USER_ID (the graph's "me" or one of its friends), else "me"; a friend's only friend is "me".
/// </summary>
internal static class FacebookLocalGraph {
    static bool _loaded;
    static Dictionary<string, object> _me;
    static Dictionary<string, object> _user;
    static List<Dictionary<string, object>> _friends = new List<Dictionary<string, object>>();
    static Dictionary<string, object> _permissions = new Dictionary<string, object>();
    static List<Dictionary<string, object>> _requests = new List<Dictionary<string, object>>();
    static List<Dictionary<string, object>> _feed = new List<Dictionary<string, object>>();
    static List<Dictionary<string, object>> _posts = new List<Dictionary<string, object>>();
    static string _accessToken;
    /// <summary>
    /// New request, feed and open graph post ids come from this counter, so they are unique only
    /// within one run; the real Graph assigns its own ids.
    /// </summary>
    static long _nextId = 900000000000001;

    internal static string FilePath {
        get {
            string path = Environment.GetEnvironmentVariable("FACEBOOK_GRAPH_FILE");
            if (string.IsNullOrEmpty(path)) {
                path = Path.Combine(Application.streamingAssetsPath, "Stubs", "facebook_graph.json");
            }
            return path;
        }
    }

    internal static string MyId { get { Dictionary<string, object> user = _user ?? _me; return user == null ? null : user["id"].ToString(); } }

    /// <summary>Picks the user FB.Login signs in (see the class comment), or the given one; false if that user is not in the graph.</summary>
    internal static bool SignIn(string id = null) {
        id = id ?? Environment.GetEnvironmentVariable("FACEBOOK_USER_ID");
        _user = string.IsNullOrEmpty(id) || (_me != null && _me["id"].ToString() == id)
            ? _me : _friends.FirstOrDefault(f => f.ContainsKey("id") && f["id"].ToString() == id);
        return _user != null;
    }

    static List<Dictionary<string, object>> FriendsOf(Dictionary<string, object> user) {
        if (user == _me) {
            return _friends;
        }
        return _me == null ? new List<Dictionary<string, object>>() : new List<Dictionary<string, object>> { _me };
    }

    internal static string AccessToken { get { return _accessToken; } }

    internal static string[] NonUserFriends() {
        return FriendsOf(_user ?? _me).Where(f => !true.Equals(f.GetValueOrDefault("installed"))).Select(f => f["id"].ToString()).ToArray();
    }

    /// <summary>
    /// The file is read once per run, even when it was missing, and nothing added afterwards is
    /// written back; changes made through the real Graph persist.
    /// </summary>
    internal static void Load() {
        if (_loaded) {
            return;
        }
        _loaded = true;
        string path = FilePath;
        if (!File.Exists(path)) {
            Debug.LogWarning("[Facebook stand-in] graph file not found: " + path);
            return;
        }
        Dictionary<string, object> graph = MiniJSON.Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object>;
        if (graph == null) {
            Debug.LogWarning("[Facebook stand-in] graph file is not a JSON object: " + path);
            return;
        }
        _me = graph.ContainsKey("me") ? graph["me"] as Dictionary<string, object> : null;
        _friends = Objects(graph, "friends");
        _requests = Objects(graph, "apprequests");
        _permissions = graph.ContainsKey("permissions") && graph["permissions"] is Dictionary<string, object>
            ? (Dictionary<string, object>)graph["permissions"] : new Dictionary<string, object>();
        // Without access_token in the file, a fixed token is used; with the real SDK, the token
        // comes from Facebook at login.
        _accessToken = graph.ContainsKey("access_token") ? graph["access_token"].ToString() : "local-test-token";
    }

    static List<Dictionary<string, object>> Objects(Dictionary<string, object> graph, string key) {
        object list;
        if (!graph.TryGetValue(key, out list) || !(list is List<object>)) {
            return new List<Dictionary<string, object>>();
        }
        return ((List<object>)list).OfType<Dictionary<string, object>>().ToList();
    }

    /// <summary>The test user accepts every permission asked for at login.</summary>
    internal static void Grant(string scope) {
        if (string.IsNullOrEmpty(scope)) {
            return;
        }
        foreach (string permission in scope.Split(',')) {
            if (permission.Trim().Length > 0) {
                _permissions[permission.Trim()] = 1L;
            }
        }
    }

    static string NewId() {
        return (_nextId++).ToString(CultureInfo.InvariantCulture);
    }

    static Dictionary<string, object> User(string id) {
        if (id == "me" || id == MyId) {
            return _user ?? _me;
        }
        if (_me != null && _me["id"].ToString() == id) {
            return _me;
        }
        return _friends.FirstOrDefault(f => f.ContainsKey("id") && f["id"].ToString() == id);
    }

    static Dictionary<string, object> Ref(string id) {
        Dictionary<string, object> user = User(id);
        return new Dictionary<string, object> {
            { "id", id }, { "name", user != null && user.ContainsKey("name") ? user["name"] : "" }
        };
    }

    internal static string AddAppRequest(string[] to, string message, string title, string data) {
        string requestId = NewId();
        foreach (string user in to) {
            _requests.Add(new Dictionary<string, object> {
                { "id", requestId + "_" + user },
                { "from", Ref(MyId) },
                { "to", Ref(user) },
                { "message", message ?? "" },
                { "title", title ?? "" },
                { "data", data ?? "" },
                { "created_time", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss+0000", CultureInfo.InvariantCulture) }
            });
        }
        return requestId;
    }

    internal static string AddFeedPost(string toId, string link, string name, string caption, string description, string picture) {
        string target = string.IsNullOrEmpty(toId) ? MyId : toId;
        string postId = target + "_" + NewId();
        _feed.Add(new Dictionary<string, object> {
            { "id", postId }, { "from", Ref(MyId) }, { "to", Ref(target) }, { "link", link ?? "" }, { "name", name ?? "" },
            { "caption", caption ?? "" }, { "description", description ?? "" }, { "picture", picture ?? "" }
        });
        return postId;
    }

    /// <summary>
    /// Answers one graph call: "user" (with fields=, including friends.fields(...)),
    /// "user/friends", "user/permissions", "user/apprequests", "user/feed", "request id" (GET, or
    /// delete through DELETE or POST method=delete), and any other POST under a user (open graph
    /// actions), which is recorded. Returns the JSON text, or null with error set.
    /// </summary>
    internal static string Answer(string query, string method, Dictionary<string, string> formData, out string error) {
        error = null;
        string path = query ?? "";
        Dictionary<string, string> args = formData == null ? new Dictionary<string, string>() : new Dictionary<string, string>(formData);
        int q = path.IndexOf('?');
        if (q >= 0) {
            foreach (string pair in path.Substring(q + 1).Split('&')) {
                int eq = pair.IndexOf('=');
                if (eq > 0) {
                    args[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1));
                }
            }
            path = path.Substring(0, q);
        }
        string[] parts = path.Trim('/').Split('/');
        string methodArg;
        if (method == "DELETE" || (args.TryGetValue("method", out methodArg) && methodArg.ToLowerInvariant() == "delete")) {
            method = "DELETE";
        }
        Dictionary<string, object> user = User(parts[0]);
        string fields;
        args.TryGetValue("fields", out fields);

        if (user != null && parts.Length == 1 && method == "GET") {
            return MiniJSON.Json.Serialize(UserObject(user, fields, true));
        }
        if (user != null && parts.Length == 2 && method == "GET") {
            string userId = user["id"].ToString();
            switch (parts[1]) {
                case "friends":
                    if (user["id"].ToString() != MyId) {
                        break;
                    }
                    return MiniJSON.Json.Serialize(Data(FriendsOf(user).Select(f => (object)UserObject(f, fields, false))));
                case "permissions":
                    if (userId != MyId) {
                        break;
                    }
                    return MiniJSON.Json.Serialize(Data(new object[] { new Dictionary<string, object>(_permissions) }));
                case "apprequests":
                    return MiniJSON.Json.Serialize(Data(_requests.Where(r => To(r) == userId).Cast<object>()));
                case "feed":
                    return MiniJSON.Json.Serialize(Data(_feed.Where(p => To(p) == userId).Cast<object>()));
            }
        }
        if (user == null && parts.Length == 1) {
            List<Dictionary<string, object>> found = _requests.Where(r => r["id"].ToString() == parts[0] || r["id"].ToString().StartsWith(parts[0] + "_")).ToList();
            if (found.Count > 0 && method == "GET") {
                return MiniJSON.Json.Serialize(found[0]);
            }
            if (found.Count > 0 && method == "DELETE") {
                foreach (Dictionary<string, object> request in found) {
                    _requests.Remove(request);
                }
                Debug.Log("[Facebook stand-in] deleted app request " + parts[0]);
                return "true";
            }
        }
        // Any POST with a known user and at least two path parts is accepted and stored with all
        // its arguments, whatever the action; the real Graph checks the action and its fields.
        if (user != null && parts.Length >= 2 && method == "POST") {
            string postId = NewId();
            Dictionary<string, object> post = new Dictionary<string, object> { { "id", postId }, { "path", path } };
            foreach (KeyValuePair<string, string> arg in args) {
                post[arg.Key] = arg.Value;
            }
            _posts.Add(post);
            Debug.Log("[Facebook stand-in] posted " + path + " " + MiniJSON.Json.Serialize(post));
            return "{\"id\":\"" + postId + "\"}";
        }
        error = "(#803) unknown graph call: " + method + " " + query;
        return null;
    }

    static string To(Dictionary<string, object> entry) {
        Dictionary<string, object> to = entry.ContainsKey("to") ? entry["to"] as Dictionary<string, object> : null;
        return to == null ? null : to["id"].ToString();
    }

    static Dictionary<string, object> Data(IEnumerable<object> items) {
        return new Dictionary<string, object> { { "data", items.ToList() } };
    }

    /// <summary>
    /// The user's fields; with a fields list only those (and id). "friends" (for the test user)
    /// gives {"data": [...]}, with friends.fields(a,b) choosing the friends' fields.
    /// </summary>
    static Dictionary<string, object> UserObject(Dictionary<string, object> user, string fields, bool withFriends) {
        Dictionary<string, object> result = new Dictionary<string, object>();
        if (string.IsNullOrEmpty(fields)) {
            foreach (KeyValuePair<string, object> pair in user) {
                result[pair.Key] = pair.Value;
            }
            return result;
        }
        result["id"] = user["id"];
        foreach (string field in SplitFields(fields)) {
            if (field == "friends" || field.StartsWith("friends.")) {
                if (!withFriends || user["id"].ToString() != MyId) {
                    continue;
                }
                string sub = null;
                int open = field.IndexOf("fields(");
                if (open >= 0) {
                    sub = field.Substring(open + 7).TrimEnd(')');
                }
                result["friends"] = Data(FriendsOf(user).Select(f => (object)UserObject(f, sub, false)));
            } else if (user.ContainsKey(field)) {
                result[field] = user[field];
            }
        }
        return result;
    }

    // Splits "a,b.fields(c,d),e" at the commas outside parentheses.
    static List<string> SplitFields(string fields) {
        List<string> result = new List<string>();
        int depth = 0;
        int start = 0;
        for (int i = 0; i <= fields.Length; i++) {
            if (i == fields.Length || (fields[i] == ',' && depth == 0)) {
                string field = fields.Substring(start, i - start).Trim();
                if (field.Length > 0) {
                    result.Add(field);
                }
                start = i + 1;
            } else if (fields[i] == '(') {
                depth++;
            } else if (fields[i] == ')') {
                depth--;
            }
        }
        return result;
    }
}
