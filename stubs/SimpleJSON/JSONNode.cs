// Stand-in for the SimpleJSON library (not available here): only the name a game file aliases (using LevelDefinition = SimpleJSON.JSONNode), no member is used.
namespace SimpleJSON {
    public class JSONNode {
    }
}
