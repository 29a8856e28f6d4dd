// Stand-in glue for the JsonFx library's object mapping (library not available here): hands the work to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace JsonFx.Json {

    internal static class JsonMapping {
        static readonly MemberContractResolver Resolver = new MemberContractResolver();

        static JsonSerializerSettings CreateSettings(List<JsonConverter> converters, bool prettyPrint) {
            JsonSerializerSettings settings = new JsonSerializerSettings {
                ContractResolver = Resolver,
                Formatting = prettyPrint ? Formatting.Indented : Formatting.None,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                DateParseHandling = DateParseHandling.None,
                Culture = CultureInfo.InvariantCulture
            };
            if (converters != null) {
                foreach (JsonConverter converter in converters) {
                    settings.Converters.Add(new ConverterAdapter(converter));
                }
            }
            settings.Converters.Add(new StringEnumConverter());
            settings.Converters.Add(new PlainObjectConverter());
            return settings;
        }

        public static string Write(object value, List<JsonConverter> converters, bool prettyPrint) {
            return JsonConvert.SerializeObject(value, CreateSettings(converters, prettyPrint));
        }

        public static object Read(string input, Type type, List<JsonConverter> converters) {
            return JsonConvert.DeserializeObject(input, type, CreateSettings(converters, false));
        }

        /// <summary>Turns a parsed token into plain values (see JsonConverter.ReadJson).</summary>
        public static object ToPlain(JToken token) {
            switch (token.Type) {
                case JTokenType.Object: {
                    Dictionary<string, object> map = new Dictionary<string, object>();
                    foreach (JProperty property in ((JObject)token).Properties()) {
                        map[property.Name] = ToPlain(property.Value);
                    }
                    return map;
                }
                case JTokenType.Array: {
                    List<object> list = new List<object>();
                    foreach (JToken item in (JArray)token) {
                        list.Add(ToPlain(item));
                    }
                    return list;
                }
                case JTokenType.Integer: {
                    object number = ((JValue)token).Value;
                    if (number is long) {
                        long value = (long)number;
                        if (value >= int.MinValue && value <= int.MaxValue) {
                            return (int)value;
                        }
                        return value;
                    }
                    return Convert.ToDouble(number, CultureInfo.InvariantCulture);
                }
                case JTokenType.Float:
                    return Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.Boolean:
                    return (bool)((JValue)token).Value;
                default:
                    return Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Public fields and properties; a property with a non-public setter is still filled.</summary>
        class MemberContractResolver : DefaultContractResolver {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization) {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                PropertyInfo propertyInfo = member as PropertyInfo;
                if (!property.Writable && propertyInfo != null && propertyInfo.GetSetMethod(true) != null) {
                    property.Writable = true;
                }
                return property;
            }
        }

        /// <summary>Members typed object are read as plain values instead of JToken.</summary>
        class PlainObjectConverter : Newtonsoft.Json.JsonConverter {
            public override bool CanConvert(Type objectType) {
                return objectType == typeof(object);
            }

            public override bool CanWrite {
                get { return false; }
            }

            public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
                return ToPlain(JToken.Load(reader));
            }

            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer) {
                throw new NotSupportedException();
            }
        }

        /// <summary>Runs a registered JsonFx converter inside Newtonsoft's serializer.</summary>
        class ConverterAdapter : Newtonsoft.Json.JsonConverter {
            readonly JsonConverter _converter;

            public ConverterAdapter(JsonConverter converter) {
                _converter = converter;
            }

            public override bool CanConvert(Type objectType) {
                return _converter.CanConvert(objectType);
            }

            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer) {
                Dictionary<string, object> members = _converter.WriteJson(value.GetType(), value);
                serializer.Serialize(writer, members);
            }

            public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
                JToken token = JToken.Load(reader);
                if (token.Type == JTokenType.Null) {
                    return null;
                }
                return _converter.ReadJson(objectType, ToPlain(token) as Dictionary<string, object>);
            }
        }
    }
}
