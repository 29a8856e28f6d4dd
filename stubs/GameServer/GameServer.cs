// Stand-in for the game's backend servers (the identity server and the match-3 game server; not available here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

/// <summary>
/// A small HTTP server on 127.0.0.1 answering the routes the game's backend request code builds
/// (identity api/v2 paths and the match-3 paths share this one host). It stores what is sent, in
/// memory and, when a data folder is given, in data.json (what clients sent) and config.json (what
/// a test or a settings file set: minimum version, valid receipts, friends, delayed purchase
/// states, device updates, A/B data) there, and answers reads from what it stored.
/// A user-scoped route finds the user from the identitySessionToken header (or the sessionAuth
/// cookie) issued by the identity routes; an unknown session answers 401.
/// </summary>
public sealed class GameServer : IDisposable {
    public class User {
        public string Id, FacebookId, DeviceId, DeviceType, ClientVersion;
        public bool Match3Registered, PlayedOnCanvas;
        public string CanvasSession, Save, MapLevel;
        public Dictionary<string, StageScore> Stages = new Dictionary<string, StageScore>();
        public Dictionary<string, Tag> Tags = new Dictionary<string, Tag>();
    }
    public class StageScore { public int Score, Stars; }
    public class Tag { public string Value, Expiry; }

    public class ServerData {
        public Dictionary<string, User> Users = new Dictionary<string, User>();
        public Dictionary<string, string> Sessions = new Dictionary<string, string>();
        public List<JsonNode> Events = new List<JsonNode>();
        public Dictionary<string, JsonNode> Recordings = new Dictionary<string, JsonNode>();
        public Dictionary<string, JsonNode> PushDevices = new Dictionary<string, JsonNode>();
        public List<JsonNode> ReceiptChecks = new List<JsonNode>();
    }

    public class ServerConfig {
        public string MinimumVersion;
        public List<string> ValidReceipts = new List<string>();
        public Dictionary<string, List<string>> Friends = new Dictionary<string, List<string>>();
        public Dictionary<string, string> DelayedPurchases = new Dictionary<string, string>();
        public Dictionary<string, List<JsonNode>> DeviceUpdates = new Dictionary<string, List<JsonNode>>();
        public JsonNode ABData;
    }

    class Reply {
        public int Status;
        public string Body = "";
        public string ContentType = "application/json";
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
        public Reply(int status, string body = "") { Status = status; Body = body ?? ""; }
    }

    static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

    readonly object _lock = new object();
    readonly string _dataDir;
    HttpListener _listener;
    Thread _thread;
    ServerData _data = new ServerData();
    ServerConfig _config = new ServerConfig();

    /// <summary>Ends with "/"; the same URL serves the identity and the game routes.</summary>
    public string BaseUrl { get; private set; }

    GameServer(string dataDir) {
        _dataDir = dataDir;
        if (_dataDir == null) return;
        Directory.CreateDirectory(_dataDir);
        string dataPath = Path.Combine(_dataDir, "data.json"), configPath = Path.Combine(_dataDir, "config.json");
        if (File.Exists(dataPath)) _data = JsonSerializer.Deserialize<ServerData>(File.ReadAllText(dataPath), JsonOptions);
        if (File.Exists(configPath)) _config = JsonSerializer.Deserialize<ServerConfig>(File.ReadAllText(configPath), JsonOptions);
    }

    public static GameServer Start(string dataDir = null) {
        var server = new GameServer(dataDir);
        for (int attempt = 0; ; attempt++) {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            try {
                listener.Start();
            } catch (HttpListenerException) {
                listener.Close();
                if (attempt >= 9) throw;
                continue;
            }
            server._listener = listener;
            server.BaseUrl = "http://127.0.0.1:" + port + "/";
            break;
        }
        server._thread = new Thread(server.Loop) { IsBackground = true, Name = "GameServer" };
        server._thread.Start();
        return server;
    }

    public void Dispose() {
        if (_listener == null) return;
        _listener.Close();
        _listener = null;
        // A request being answered finishes storing before another server may read the folder.
        _thread.Join(5000);
    }

    // ---- What a test (or the settings in config.json) puts there; no route does these ----

    /// <summary>A receipt whose purchaseToken was added here is valid; any other answers 418.</summary>
    public void AddValidReceipt(string purchaseToken) {
        lock (_lock) { _config.ValidReceipts.Add(purchaseToken); Persist(); }
    }

    /// <summary>Versions below this answer unsupported; null means every version is supported.</summary>
    public void SetMinimumVersion(string version) {
        lock (_lock) { _config.MinimumVersion = version; Persist(); }
    }

    /// <summary>Makes the Facebook users friends of each other (both ways).</summary>
    public void AddFriends(string facebookId, params string[] friendFacebookIds) {
        lock (_lock) {
            foreach (string friend in friendFacebookIds) {
                AddFriend(facebookId, friend);
                AddFriend(friend, facebookId);
            }
            Persist();
        }
    }

    /// <summary>The status facebook/delayed/{id} answers ("complete", "fail", "pending").</summary>
    public void SetDelayedPurchaseStatus(string purchaseId, string status) {
        lock (_lock) { _config.DelayedPurchases[purchaseId] = status; Persist(); }
    }

    /// <summary>A support grant for a device, e.g. {"diamonds":5}; handed out once by user/device/{id}/updates.</summary>
    public void AddDeviceUpdate(string deviceId, string payloadJson) {
        lock (_lock) {
            if (!_config.DeviceUpdates.ContainsKey(deviceId)) _config.DeviceUpdates[deviceId] = new List<JsonNode>();
            _config.DeviceUpdates[deviceId].Add(new JsonObject { ["payload"] = JsonNode.Parse(payloadJson) });
            Persist();
        }
    }

    /// <summary>
    /// Other players already on the server (a settings file, e.g. the player's
    /// Assets/StreamingAssets/Stubs/game_server.json): {"friends": {facebookId: [facebookId...]},
    /// "users": [{"facebookId", "mapLevel", "stages": [{"stage", "score", "stars"}]}]}. A user whose
    /// Facebook id is already known is left as stored; friendships go both ways.
    /// </summary>
    public void Seed(string path) {
        if (!File.Exists(path)) return;
        JsonNode seed = JsonNode.Parse(File.ReadAllText(path));
        lock (_lock) {
            if (seed["friends"] is JsonObject friends) {
                foreach (var pair in friends) {
                    foreach (JsonNode friend in pair.Value.AsArray()) {
                        AddFriend(pair.Key, friend.ToString());
                        AddFriend(friend.ToString(), pair.Key);
                    }
                }
            }
            if (seed["users"] is JsonArray users) {
                foreach (JsonNode entry in users) {
                    string facebookId = (string)entry["facebookId"];
                    if (facebookId == null || FindByFacebookId(facebookId) != null) continue;
                    User user = NewUser(null);
                    user.FacebookId = facebookId;
                    user.Match3Registered = true;
                    user.MapLevel = entry["mapLevel"]?.ToString();
                    if (entry["stages"] is JsonArray stages) {
                        foreach (JsonNode stage in stages) user.Stages[stage["stage"].ToString()] = new StageScore { Score = Int(stage["score"]), Stars = Int(stage["stars"]) };
                    }
                }
            }
            Persist();
        }
    }

    void AddFriend(string a, string b) {
        if (!_config.Friends.ContainsKey(a)) _config.Friends[a] = new List<string>();
        if (!_config.Friends[a].Contains(b)) _config.Friends[a].Add(b);
    }

    // ---- HTTP ----

    void Loop() {
        HttpListener listener = _listener;
        while (listener.IsListening) {
            HttpListenerContext context;
            try {
                context = listener.GetContext();
            } catch (Exception) {
                break;
            }
            Handle(context);
        }
    }

    void Handle(HttpListenerContext context) {
        Reply reply;
        try {
            HttpListenerRequest request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            var query = HttpUtility.ParseQueryString(request.Url.Query);
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in request.Headers.AllKeys) headers[name] = request.Headers[name];
            string cookie = request.Cookies["sessionAuth"] != null ? request.Cookies["sessionAuth"].Value : null;
            lock (_lock) {
                reply = Route(request.HttpMethod, path, query, headers, cookie, body);
                Persist();
            }
            Console.WriteLine("[GameServer] " + request.HttpMethod + " " + request.Url.PathAndQuery + " -> " + reply.Status);
            {
            }
        } catch (Exception e) {
            reply = new Reply(500, new JsonObject { ["error"] = e.Message }.ToJsonString());
        }
        try {
            HttpListenerResponse response = context.Response;
            response.StatusCode = reply.Status;
            foreach (var header in reply.Headers) response.AddHeader(header.Key, header.Value);
            if (reply.Status != 204 && reply.Status != 304) {
                byte[] bytes = Encoding.UTF8.GetBytes(reply.Body);
                response.ContentType = reply.ContentType + "; charset=utf-8";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
        } catch (Exception) {
            // The client went away.
        }
    }

    static bool Match(string[] path, string pattern, out string[] args) {
        string[] parts = pattern.Split('/');
        args = null;
        if (parts.Length != path.Length) return false;
        var found = new List<string>();
        for (int i = 0; i < parts.Length; i++) {
            if (parts[i] == "*") found.Add(path[i]);
            else if (parts[i] != path[i]) return false;
        }
        args = found.ToArray();
        return true;
    }

    Reply Route(string method, string[] p, System.Collections.Specialized.NameValueCollection query, Dictionary<string, string> headers, string cookie, string body) {
        JsonNode json = ParseJson(body);
        string token = headers.ContainsKey("identitySessionToken") && headers["identitySessionToken"] != "" ? headers["identitySessionToken"] : cookie;
        User user = token != null && _data.Sessions.ContainsKey(token) ? _data.Users[_data.Sessions[token]] : null;
        string[] a;

        // Identity server
        if (Match(p, "api/v2/providers/*/games/*/users", out a)) {
            if (method != "POST") return new Reply(405);
            if (a[0] == "facebook") return RegisterFacebook(Arg(query, json, "facebookID"), Arg(query, json, "accessToken"), json);
            if (a[0] == "anonymous") return RegisterAnonymous(json);
            return new Reply(404);
        }
        if (Match(p, "api/v2/providers/*/games/*/session", out a)) {
            if (a[0] == "facebook") {
                User known = FindByFacebookId(Arg(query, json, "facebookID"));
                if (known == null || string.IsNullOrEmpty(Arg(query, json, "accessToken"))) return Unauthorized();
                return Identity(200, known);
            }
            if (a[0] == "anonymous") {
                string id = Arg(query, json, "gameUserID");
                string device = Arg(query, json, "deviceID") ?? (string)json?["device"]?["deviceID"];
                if (id == null || !_data.Users.ContainsKey(id) || _data.Users[id].DeviceId != device) return Unauthorized();
                return Identity(200, _data.Users[id]);
            }
            return new Reply(404);
        }
        if (Match(p, "api/v2/users/tags", out a)) {
            if (user == null) return Unauthorized();
            if (method == "GET") {
                var tags = new JsonObject();
                foreach (var tag in user.Tags) tags[tag.Key] = new JsonObject { ["value"] = tag.Value.Value, ["expiryDate"] = tag.Value.Expiry };
                return Json(200, new JsonObject { ["mapping"] = tags });
            }
            if (!(json?["mapping"] is JsonObject mapping)) return new Reply(400);
            foreach (var pair in mapping) user.Tags[pair.Key] = new Tag { Value = pair.Value?.ToString(), Expiry = (string)json["expiryDate"] };
            return new Reply(204);
        }

        // Game server: routes that need no user
        if (Match(p, "version/*/*/supported", out a)) {
            return Json(200, new JsonObject { ["supported"] = IsSupported(a[0] + "/" + a[1]) });
        }
        if (Match(p, "receiptvalidation", out a)) {
            if (method != "POST") return new Reply(405);
            string purchaseToken = (string)json?["purchaseToken"];
            bool valid = purchaseToken != null && _config.ValidReceipts.Contains(purchaseToken);
            _data.ReceiptChecks.Add(new JsonObject { ["receipt"] = json?.DeepClone(), ["valid"] = valid, ["user"] = user?.Id });
            return valid ? Json(200, new JsonObject { ["valid"] = true }) : new Reply(418, "{\"valid\":false}");
        }
        if (Match(p, "games/*/versions/*/events/*", out a)) {
            if (method != "POST") return new Reply(405);
            _data.Events.Add(new JsonObject { ["game"] = a[0], ["version"] = a[1], ["event"] = a[2], ["user"] = user?.Id, ["body"] = json?.DeepClone() ?? body });
            return new Reply(204);
        }
        if (Match(p, "abquery/games/*/versions/*", out a)) {
            // With none stored: no experiments, under the empty state key.
            return Json(200, _config.ABData?.DeepClone() ?? new JsonObject { ["stateKey"] = "", ["experiments"] = new JsonArray() });
        }
        if (Match(p, "levelrecording", out a)) {
            if (method != "POST") return new Reply(405);
            string fileName = (string)json?["fileName"];
            if (fileName == null) return new Reply(400);
            _data.Recordings[fileName] = json.DeepClone();
            return new Reply(201);
        }
        if (Match(p, "user/device/register", out a)) {
            string deviceId = (string)json?["deviceID"];
            if (deviceId == null) return new Reply(400);
            _data.PushDevices[deviceId] = new JsonObject { ["deviceToken"] = (string)json["deviceToken"], ["user"] = user?.Id };
            return new Reply(204);
        }
        if (Match(p, "user/device/*/updates", out a)) {
            var updates = new JsonArray();
            if (_config.DeviceUpdates.ContainsKey(a[0])) {
                foreach (JsonNode update in _config.DeviceUpdates[a[0]]) updates.Add(update.DeepClone());
                _config.DeviceUpdates.Remove(a[0]);
            }
            return Json(200, updates);
        }
        if (Match(p, "facebook/delayed/*", out a)) {
            if (!_config.DelayedPurchases.ContainsKey(a[0])) return new Reply(404);
            return Json(200, new JsonObject { ["status"] = _config.DelayedPurchases[a[0]] });
        }
        if (Match(p, "facebook/canvas", out a)) {
            User canvasUser = user ?? (headers.ContainsKey("GameUserID") && _data.Users.ContainsKey(headers["GameUserID"]) ? _data.Users[headers["GameUserID"]] : null);
            bool valid = canvasUser != null && canvasUser.CanvasSession != null && headers.ContainsKey("FacebookCanvasSession") && headers["FacebookCanvasSession"] == canvasUser.CanvasSession;
            return valid ? new Reply(200) : new Reply(409);
        }

        // Game server: routes of the signed-in user
        bool userRoute = p.Length > 0 && new[] { "user", "facebook", "map", "friends", "stage", "resetuser" }.Contains(p[0]);
        if (!userRoute) return new Reply(404);
        if (user == null) return Unauthorized();

        if (Match(p, "user/register", out a)) {
            if (user.Match3Registered) return new Reply(409);
            user.Match3Registered = true;
            return new Reply(201);
        }
        if (Match(p, "user/rewards", out a)) {
            return Json(200, new JsonObject { ["playedOnCanvas"] = user.PlayedOnCanvas });
        }
        if (Match(p, "facebook/canvas/start", out a)) {
            user.CanvasSession = NewId();
            user.PlayedOnCanvas = true;
            return Json(200, JsonValue.Create(user.CanvasSession));
        }
        if (Match(p, "facebook/canvas/gamedata", out a)) {
            if (method == "GET") return new Reply(200, user.Save ?? "") { ContentType = "text/plain" };
            user.Save = body;
            return new Reply(204);
        }
        if (Match(p, "map", out a)) {
            if (method == "GET") return user.MapLevel == null ? new Reply(204) : Json(200, new JsonObject { ["level"] = user.MapLevel });
            string level = json?["level"]?.ToString();
            if (level == null) return new Reply(400);
            user.MapLevel = level;
            return new Reply(204);
        }
        if (Match(p, "map/friends", out a)) {
            var map = new JsonArray();
            foreach (User friend in Friends(user).Where(f => f.MapLevel != null)) {
                map.Add(new JsonObject { ["userId"] = friend.Id, ["facebookId"] = friend.FacebookId, ["level"] = friend.MapLevel });
            }
            return Json(200, new JsonObject { ["map"] = map });
        }
        if (Match(p, "friends", out a)) {
            var friends = new JsonArray();
            foreach (User friend in Friends(user)) friends.Add(new JsonObject { ["id"] = friend.Id, ["facebookId"] = friend.FacebookId });
            return Json(200, friends);
        }
        if (Match(p, "stage", out a)) {
            if (method == "GET") {
                var stages = new JsonArray();
                foreach (var stage in user.Stages) stages.Add(new JsonObject { ["stage"] = stage.Key, ["score"] = stage.Value.Score, ["stars"] = stage.Value.Stars });
                return Json(200, new JsonObject { ["stages"] = stages });
            }
            if (!(json?["stages"] is JsonArray posted)) return new Reply(400);
            foreach (JsonNode entry in posted) {
                string id = entry?["stage"]?.ToString();
                if (id == null) return new Reply(400);
                if (!user.Stages.ContainsKey(id)) user.Stages[id] = new StageScore();
                user.Stages[id].Score = Math.Max(user.Stages[id].Score, Int(entry["score"]));
                user.Stages[id].Stars = Math.Max(user.Stages[id].Stars, Int(entry["stars"]));
            }
            return new Reply(204);
        }
        if (Match(p, "stage/*", out a)) {
            var scores = new JsonArray();
            var players = new List<User> { user };
            if (json?["friends"] is JsonArray asked) {
                foreach (JsonNode id in asked) {
                    User friend = FindByFacebookId(id?.ToString());
                    if (friend != null && !players.Contains(friend)) players.Add(friend);
                }
            }
            foreach (User player in players) {
                if (player.FacebookId != null && player.Stages.ContainsKey(a[0])) scores.Add(new JsonObject { ["facebookId"] = player.FacebookId, ["score"] = player.Stages[a[0]].Score });
            }
            return Json(200, new JsonObject { ["friends"] = scores });
        }
        if (Match(p, "resetuser", out a)) {
            user.Save = null;
            user.MapLevel = null;
            user.Stages.Clear();
            return new Reply(204);
        }
        return new Reply(404);
    }

    // ---- Identity ----

    Reply RegisterAnonymous(JsonNode json) {
        var user = NewUser(json);
        return Identity(201, user);
    }

    /// <summary>
    /// New Facebook id: 201 with the identity in the body (an anonymous user named by gameUserID in
    /// the body is linked). Known id: 200 with the body when no gameUserID was sent, 304 when the
    /// same gameUserID was sent, 409 when another was sent; 304 and 409 carry the identity in headers.
    /// </summary>
    Reply RegisterFacebook(string facebookId, string accessToken, JsonNode json) {
        if (string.IsNullOrEmpty(facebookId) || string.IsNullOrEmpty(accessToken)) return new Reply(400);
        string sentId = (string)json?["gameUserID"];
        User user = FindByFacebookId(facebookId);
        if (user != null) {
            if (sentId == null) return Identity(200, user);
            return Identity(sentId == user.Id ? 304 : 409, user);
        }
        if (sentId != null && _data.Users.ContainsKey(sentId) && _data.Users[sentId].FacebookId == null) user = _data.Users[sentId];
        else user = NewUser(json);
        user.FacebookId = facebookId;
        return Identity(201, user);
    }

    User NewUser(JsonNode json) {
        var user = new User {
            Id = NewId(),
            DeviceId = (string)json?["device"]?["deviceID"],
            DeviceType = (string)json?["device"]?["deviceType"],
            ClientVersion = json?["clientVersion"]?.ToString()
        };
        _data.Users[user.Id] = user;
        return user;
    }

    /// <summary>
    /// Issues a new session token. The identity goes in the headers gameUserID, sessionToken,
    /// facebookID (and cookie sessionAuth) always, and in the JSON body with the same keys unless
    /// the status is 304/409.
    /// </summary>
    Reply Identity(int status, User user) {
        string token = NewId();
        _data.Sessions[token] = user.Id;
        var identity = new JsonObject { ["gameUserID"] = user.Id, ["sessionToken"] = token };
        if (user.FacebookId != null) identity["facebookID"] = user.FacebookId;
        Reply reply = status == 304 || status == 409 ? new Reply(status) : Json(status, identity);
        foreach (var pair in identity) reply.Headers[pair.Key] = pair.Value.ToString();
        reply.Headers["Set-Cookie"] = "sessionAuth=" + token + "; path=/";
        return reply;
    }

    // ---- Helpers ----

    User FindByFacebookId(string facebookId) {
        if (string.IsNullOrEmpty(facebookId)) return null;
        return _data.Users.Values.FirstOrDefault(u => u.FacebookId == facebookId);
    }

    IEnumerable<User> Friends(User user) {
        if (user.FacebookId == null || !_config.Friends.ContainsKey(user.FacebookId)) return new User[0];
        return _config.Friends[user.FacebookId].Select(FindByFacebookId).Where(f => f != null && f != user).ToList();
    }

    /// <summary>Compares the first dotted number in the path (e.g. 1.2.3) with the minimum version.</summary>
    bool IsSupported(string versionText) {
        if (string.IsNullOrEmpty(_config.MinimumVersion)) return true;
        int[] version = ParseVersion(versionText), minimum = ParseVersion(_config.MinimumVersion);
        if (version == null || minimum == null) return false;
        for (int i = 0; i < Math.Max(version.Length, minimum.Length); i++) {
            int v = i < version.Length ? version[i] : 0, m = i < minimum.Length ? minimum[i] : 0;
            if (v != m) return v > m;
        }
        return true;
    }

    static int[] ParseVersion(string text) {
        Match match = Regex.Match(text, @"\d+(\.\d+)+");
        if (!match.Success) match = Regex.Match(text, @"\d+");
        if (!match.Success) return null;
        return match.Value.Split('.').Select(int.Parse).ToArray();
    }

    static string Arg(System.Collections.Specialized.NameValueCollection query, JsonNode json, string name) {
        return query[name] ?? (json is JsonObject ? json[name]?.ToString() : null);
    }

    static int Int(JsonNode node) {
        int value;
        if (node == null) return 0;
        if (node is JsonValue v && v.TryGetValue(out value)) return value;
        return int.TryParse(node.ToString(), out value) ? value : 0;
    }

    static JsonNode ParseJson(string body) {
        if (string.IsNullOrWhiteSpace(body)) return null;
        try {
            return JsonNode.Parse(body);
        } catch (JsonException) {
            return null;
        }
    }

    static string NewId() {
        return Guid.NewGuid().ToString("N");
    }

    static Reply Json(int status, JsonNode node) {
        return new Reply(status, node.ToJsonString());
    }

    static Reply Unauthorized() {
        return new Reply(401, "{\"error\":\"unknown session\"}");
    }

    void Persist() {
        if (_dataDir == null) return;
        Write("data.json", JsonSerializer.Serialize(_data, JsonOptions));
        Write("config.json", JsonSerializer.Serialize(_config, JsonOptions));
    }

    // Whole files only: a reader never sees one half written.
    void Write(string name, string text) {
        string path = Path.Combine(_dataDir, name);
        File.WriteAllText(path + ".tmp", text);
        File.Move(path + ".tmp", path, true);
    }
}
