using System;

/// <summary>
/// Enum parsing by name (case ignored); only names the enum defines are accepted.
/// </summary>
public static class EnumUtils
{
    public static bool TryParseEnum<T>(string value, out T result) where T : struct
    {
        if (!string.IsNullOrEmpty(value) && Enum.TryParse<T>(value.Trim(), true, out result) && Enum.IsDefined(typeof(T), result))
        {
            return true;
        }
        result = default(T);
        return false;
    }

    /// <summary>
    /// Gives defaultValue in result when the string names no value.
    /// </summary>
    public static bool TryParseEnum<T>(string value, T defaultValue, out T result) where T : struct
    {
        if (TryParseEnum<T>(value, out result))
        {
            return true;
        }
        result = defaultValue;
        return false;
    }

    /// <summary>
    /// Throws ArgumentException when the string names no value.
    /// </summary>
    public static T ParseEnum<T>(string value) where T : struct
    {
        T result;
        if (!TryParseEnum<T>(value, out result))
        {
            throw new ArgumentException("'" + value + "' is not a " + typeof(T).Name);
        }
        return result;
    }
}
