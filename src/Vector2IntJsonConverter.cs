/*
 * Converts Vector2Int to and from the dictionary form JsonFx works with: writing builds a
 * dictionary with x and y, and reading turns whatever values come back into ints.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;

namespace CommonTypes
{
    /// <summary>
    /// Writes a Vector2Int as {"x":..,"y":..} and reads it back (recordings).
    /// </summary>
    public class Vector2IntJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type t)
        {
            return t == typeof(Vector2Int) || t == typeof(Vector2Int?);
        }

        public override Dictionary<string, object> WriteJson(Type type, object value)
        {
            Vector2Int vector = (Vector2Int)value;
            return new Dictionary<string, object> { { "x", vector.x }, { "y", vector.y } };
        }

        public override object ReadJson(Type type, Dictionary<string, object> value)
        {
            object x;
            object y;
            value.TryGetValue("x", out x);
            value.TryGetValue("y", out y);
            // A missing key reads as 0; Convert.ToInt32 also accepts long or double values, and
            // rounds a double such as 2.5 to the even 2.
            return new Vector2Int(Convert.ToInt32(x ?? 0), Convert.ToInt32(y ?? 0));
        }
    }
}
