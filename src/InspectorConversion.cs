/*
 * Conversion checks the target type in a fixed order and recurses into element, key, value and
 * member types, so nested shapes such as a list of arrays or a dictionary of lists are built level
 * by level. A value whose shape does not fit an array, list, dictionary or object target fails
 * with InvalidCastException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

/// <summary>
/// Turns values read from tweak data (JSON/UBJSON: numbers, bools, strings, lists and
/// string-keyed dictionaries) into the type of the member they are applied to: numbers, enums
/// (from a name or a number), arrays, lists, dictionaries (keys parsed from their strings) and
/// plain structs and classes (from a dictionary of their public fields and properties, e.g.
/// {"x":1,"y":2} for a Vector2Int).
/// </summary>
public static class InspectorConversion
{
    public static object Convert(object value, Type target)
    {
        // Null comes back as null for any target, value types included, before any type check
        // runs.
        if (value == null)
        {
            return null;
        }

        // An int? target is converted as int, and the boxed int can then be stored in the nullable
        // member.
        Type nullableOf = Nullable.GetUnderlyingType(target);
        if (nullableOf != null)
        {
            target = nullableOf;
        }

        if (target == typeof(object))
        {
            return value;
        }

        if (target.IsEnum)
        {
            // A string is read as a member name, ignoring case, and anything else as its number,
            // so "harvest" and 1 both give LevelModeType.Harvest.
            string name = value as string;
            if (name != null)
            {
                return Enum.Parse(target, name, true);
            }
            return Enum.ToObject(target, System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
        }

        if (target == typeof(string))
        {
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        if (target.IsPrimitive || target == typeof(decimal))
        {
            // Numbers may arrive as another numeric type, such as a double for an int member;
            // ChangeType turns 3.0 into 3 and throws OverflowException when the value does not
            // fit.
            return System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        if (target.IsArray)
        {
            IList source = AsList(value, target);
            Type elementType = target.GetElementType();
            Array array = Array.CreateInstance(elementType, source.Count);
            for (int i = 0; i < source.Count; i++)
            {
                array.SetValue(Convert(source[i], elementType), i);
            }
            return array;
        }

        if (target.IsGenericType && target.GetGenericTypeDefinition() == typeof(List<>))
        {
            IList source = AsList(value, target);
            Type elementType = target.GetGenericArguments()[0];
            IList list = (IList)Activator.CreateInstance(target);
            foreach (object item in source)
            {
                list.Add(Convert(item, elementType));
            }
            return list;
        }

        if (target.IsGenericType && target.GetGenericTypeDefinition() == typeof(Dictionary<,>))
        {
            IDictionary source = AsDictionary(value, target);
            Type[] arguments = target.GetGenericArguments();
            IDictionary dictionary = (IDictionary)Activator.CreateInstance(target);
            foreach (DictionaryEntry entry in source)
            {
                // Keys come in as strings and are converted to the key type, so "5" becomes 5 for
                // a Dictionary<int, int>. When two keys convert to the same value, the later one's
                // value is the one kept.
                dictionary[Convert(entry.Key, arguments[0])] = Convert(entry.Value, arguments[1]);
            }
            return dictionary;
        }

        // Only targets that are not enums, primitives, strings, arrays, lists or dictionaries
        // reach this point, and a value already of the target type is kept as it is.
        if (target.IsInstanceOfType(value))
        {
            return value;
        }

        return ConvertToObject(AsDictionary(value, target), target);
    }

    /// <summary>
    /// Builds a struct or class from its public fields and properties named in the dictionary;
    /// members not named keep their defaults.
    /// </summary>
    private static object ConvertToObject(IDictionary source, Type target)
    {
        // Passing true allows a non-public parameterless constructor to be used; a struct needs no
        // constructor.
        object result = Activator.CreateInstance(target, true);
        foreach (DictionaryEntry entry in source)
        {
            string memberName = System.Convert.ToString(entry.Key, CultureInfo.InvariantCulture);
            // A public field of that exact name wins over a property. A name that matches neither,
            // or a property with no set accessor, is skipped without error.
            FieldInfo field = target.GetField(memberName, BindingFlags.Public | BindingFlags.Instance);
            if (field != null)
            {
                field.SetValue(result, Convert(entry.Value, field.FieldType));
                continue;
            }
            PropertyInfo property = target.GetProperty(memberName, BindingFlags.Public | BindingFlags.Instance);
            if (property != null && property.CanWrite)
            {
                property.SetValue(result, Convert(entry.Value, property.PropertyType), null);
            }
        }
        return result;
    }

    private static IList AsList(object value, Type target)
    {
        IList list = value as IList;
        if (list == null)
        {
            throw new InvalidCastException(string.Format("Cannot convert {0} to {1}: a list was expected", value.GetType(), target));
        }
        return list;
    }

    private static IDictionary AsDictionary(object value, Type target)
    {
        IDictionary dictionary = value as IDictionary;
        if (dictionary == null)
        {
            throw new InvalidCastException(string.Format("Cannot convert {0} to {1}", value.GetType(), target));
        }
        return dictionary;
    }
}
