// Stand-in for the JsonFx library's JsonConverter base class (library not available here).
using System;
using System.Collections.Generic;

namespace JsonFx.Json {

    /// <summary>
    /// Base of the custom converters registered with JsonReaderSettings/JsonWriterSettings.AddTypeConverter.
    /// CanConvert is asked with the value's runtime type when writing and with the declared (member
    /// or requested) type when reading. WriteJson returns the members to write as a JSON object (its
    /// values are written like any other value, so registered converters apply to them too).
    /// ReadJson gets that JSON object as plain values: Dictionary&lt;string, object&gt; for objects,
    /// List&lt;object&gt; for arrays, int (or long when it does not fit) for integers, double for
    /// other numbers, string, bool and null; use Convert.ToXxx to read numbers.
    /// </summary>
    public abstract class JsonConverter {
        public abstract bool CanConvert(Type t);

        public abstract Dictionary<string, object> WriteJson(Type type, object value);

        public abstract object ReadJson(Type type, Dictionary<string, object> value);
    }
}
