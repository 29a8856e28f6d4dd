// Stand-in for the JsonFx library's reader/writer settings (library not available here).
using System.Collections.Generic;

namespace JsonFx.Json {

    public class JsonReaderSettings {
        internal readonly List<JsonConverter> Converters = new List<JsonConverter>();

        public void AddTypeConverter(JsonConverter converter) {
            Converters.Add(converter);
        }
    }

    public class JsonWriterSettings {
        internal readonly List<JsonConverter> Converters = new List<JsonConverter>();

        /// <summary>Indents the output over several lines when true.</summary>
        public bool PrettyPrint { get; set; }

        public void AddTypeConverter(JsonConverter converter) {
            Converters.Add(converter);
        }
    }

    public static class JsonDataWriter {
        public static JsonWriterSettings CreateSettings(bool prettyPrint) {
            return new JsonWriterSettings { PrettyPrint = prettyPrint };
        }
    }
}
