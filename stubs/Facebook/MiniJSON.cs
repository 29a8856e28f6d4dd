// Stand-in for the MiniJSON copy bundled in the Facebook Unity SDK (Facebook.MiniJSON.Json; SDK not available here).
namespace Facebook.MiniJSON {
    /// <summary>Same reading and writing as the MiniJSON stand-in (global::MiniJSON.Json).</summary>
    public static class Json {
        public static object Deserialize(string json) {
            return global::MiniJSON.Json.Deserialize(json);
        }

        public static string Serialize(object obj) {
            return global::MiniJSON.Json.Serialize(obj);
        }
    }
}
