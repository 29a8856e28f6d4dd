// Stand-in for the MiniJSON library's Json class (library not available here); the work is done by System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON {

    /// <summary>
    /// Deserialize gives Dictionary&lt;string, object&gt; for objects, List&lt;object&gt; for arrays,
    /// long for integers, double for other numbers, string, bool and null; invalid text gives null.
    /// Serialize writes dictionaries, lists/arrays, strings, numbers (invariant culture), bools and
    /// null; any other value is written as the string of its ToString().
    /// </summary>
    public static class Json {

        public static object Deserialize(string json) {
            if (json == null) {
                return null;
            }
            try {
                using (JsonDocument document = JsonDocument.Parse(json)) {
                    return ToObject(document.RootElement);
                }
            } catch (JsonException) {
                return null;
            }
        }

        static object ToObject(JsonElement element) {
            switch (element.ValueKind) {
                case JsonValueKind.Object: {
                    Dictionary<string, object> map = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject()) {
                        map[property.Name] = ToObject(property.Value);
                    }
                    return map;
                }
                case JsonValueKind.Array: {
                    List<object> list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray()) {
                        list.Add(ToObject(item));
                    }
                    return list;
                }
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number: {
                    string raw = element.GetRawText();
                    long integer;
                    // An exponent or an integer beyond the long range gives a double here.
                    // MiniJSON checks only for '.', so it gives 0 (long) for such text.
                    if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && element.TryGetInt64(out integer)) {
                        return integer;
                    }
                    return element.GetDouble();
                }
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        public static string Serialize(object obj) {
            using (MemoryStream stream = new MemoryStream()) {
                JsonWriterOptions options = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, options)) {
                    WriteValue(writer, obj);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        static void WriteValue(Utf8JsonWriter writer, object value) {
            if (value == null) {
                writer.WriteNullValue();
            } else if (value is string) {
                writer.WriteStringValue((string)value);
            } else if (value is bool) {
                writer.WriteBooleanValue((bool)value);
            } else if (value is char) {
                writer.WriteStringValue(value.ToString());
            } else if (value is IDictionary) {
                writer.WriteStartObject();
                foreach (DictionaryEntry entry in (IDictionary)value) {
                    writer.WritePropertyName(entry.Key.ToString());
                    WriteValue(writer, entry.Value);
                }
                writer.WriteEndObject();
            } else if (value is IList) {
                writer.WriteStartArray();
                foreach (object item in (IList)value) {
                    WriteValue(writer, item);
                }
                writer.WriteEndArray();
            } else if (value is float) {
                writer.WriteNumberValue((float)value);
            } else if (value is double) {
                writer.WriteNumberValue((double)value);
            } else if (value is decimal) {
                writer.WriteNumberValue((decimal)value);
            } else if (value is sbyte || value is short || value is int || value is long) {
                writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            } else if (value is byte || value is ushort || value is uint || value is ulong) {
                writer.WriteNumberValue(Convert.ToUInt64(value, CultureInfo.InvariantCulture));
            } else {
                writer.WriteStringValue(value.ToString());
            }
        }
    }
}
