/*
 * Reads and writes recorded actions by reflection. WriteJson maps each readable, writable,
 * non-indexed public property and adds an ActionType entry; ReadJson resolves ActionType within
 * ActionBase's namespace and assembly, creates that class with no arguments and sets each matching
 * property. Names that are not ActionBase subclasses are rejected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using JsonFx.Json;
using Recording;

namespace CommonTypes
{
    /// <summary>
    /// Writes a recorded action as its public properties plus "ActionType" (the class name in
    /// namespace Recording), so a list of ActionBase reads back into the right subclasses.
    /// </summary>
    public class RecordingActionJsonConverter : JsonConverter
    {
        private const string TYPE_KEY = "ActionType";

        public override bool CanConvert(Type t)
        {
            return typeof(ActionBase).IsAssignableFrom(t);
        }

        public override Dictionary<string, object> WriteJson(Type type, object value)
        {
            Dictionary<string, object> map = new Dictionary<string, object>();
            // Short name only; ReadJson rebuilds the full name from ActionBase's namespace, so
            // every action class must live there.
            map.Add(TYPE_KEY, value.GetType().Name);
            foreach (PropertyInfo property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                {
                    map[property.Name] = property.GetValue(value, null);
                }
            }
            return map;
        }

        public override object ReadJson(Type type, Dictionary<string, object> value)
        {
            object typeName;
            if (!value.TryGetValue(TYPE_KEY, out typeName) || typeName == null)
            {
                // A map without ActionType throws rather than guessing a class.
                throw new InvalidOperationException("Recorded action without " + TYPE_KEY);
            }

            Type actionType = typeof(ActionBase).Assembly.GetType(typeof(ActionBase).Namespace + "." + typeName);
            if (actionType == null || !typeof(ActionBase).IsAssignableFrom(actionType))
            {
                throw new InvalidOperationException("Unknown recorded action type " + typeName);
            }

            ActionBase action = (ActionBase)Activator.CreateInstance(actionType);
            foreach (KeyValuePair<string, object> entry in value)
            {
                PropertyInfo property = actionType.GetProperty(entry.Key, BindingFlags.Public | BindingFlags.Instance);
                // The ActionType key matches no property and is skipped, as are unknown keys; a
                // null entry leaves the property at its default.
                if (property == null || !property.CanWrite || entry.Value == null)
                {
                    continue;
                }
                // ChangeType turns a number parsed as another numeric type into the property's own
                // type, such as float for Time or int for the cells; a value that cannot be
                // converted throws.
                property.SetValue(action, Convert.ChangeType(entry.Value, property.PropertyType, CultureInfo.InvariantCulture), null);
            }
            return action;
        }
    }
}
