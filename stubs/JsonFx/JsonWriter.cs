// Stand-in for the JsonFx library's JsonWriter (library not available here); Newtonsoft.Json does the work.
using System.Text;

namespace JsonFx.Json {

    /// <summary>
    /// Writes an object as JSON to a StringBuilder: dictionaries as objects, lists and arrays as
    /// arrays, other objects by their public fields and properties, enums by name, with the
    /// converters of Settings applied.
    /// </summary>
    public class JsonWriter {
        readonly StringBuilder _output;

        public JsonWriter(StringBuilder output) {
            _output = output;
            Settings = new JsonWriterSettings();
        }

        public JsonWriterSettings Settings { get; set; }

        public void Write(object value) {
            JsonWriterSettings settings = Settings ?? new JsonWriterSettings();
            _output.Append(JsonMapping.Write(value, settings.Converters, settings.PrettyPrint));
        }

        public static string Serialize(object value) {
            return JsonMapping.Write(value, null, false);
        }
    }
}
