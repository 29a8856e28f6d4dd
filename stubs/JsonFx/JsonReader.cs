// Stand-in for the JsonFx library's JsonReader (library not available here); Newtonsoft.Json does the work.
using System;
using System.Collections.Generic;

namespace JsonFx.Json {

    /// <summary>
    /// Reads JSON text into a typed object: public fields and properties (also those with a
    /// non-public setter) are filled by name, enums by name or number, members typed object get
    /// plain values (Dictionary&lt;string, object&gt;, List&lt;object&gt;, int/long, double, string,
    /// bool, null), and the registered converters build the types they accept.
    /// </summary>
    public class JsonReader {
        readonly string _input;
        readonly JsonReaderSettings _settings;

        public JsonReader(string input) : this(input, new JsonReaderSettings()) {
        }

        public JsonReader(string input, JsonReaderSettings settings) {
            _input = input;
            _settings = settings ?? new JsonReaderSettings();
        }

        /// <summary>
        /// A request for List&lt;T&gt; answers a T[] holding the items: callers cast the result to
        /// the array type (MobileDataCache).
        /// </summary>
        public object Deserialize(Type type) {
            Type target = type;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
                target = type.GetGenericArguments()[0].MakeArrayType();
            }
            return JsonMapping.Read(_input, target, _settings.Converters);
        }

        public static T Deserialize<T>(string input) {
            return (T)JsonMapping.Read(input, typeof(T), null);
        }
    }
}
