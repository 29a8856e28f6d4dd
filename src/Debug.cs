/// <summary>
/// The game's log wrapper. It shadows UnityEngine.Debug for the game's code and hands every line to
/// it; the colour overloads tint the line with a rich-text tag in the editor console only.
/// </summary>
public static class Debug
{
    /// <summary>
    /// Colours for the log overloads that take one.
    /// </summary>
    public static class Color
    {
        public static readonly UnityEngine.Color cyan = UnityEngine.Color.cyan;
        public static readonly UnityEngine.Color orange = new UnityEngine.Color(1f, 0.5f, 0f, 1f);
        public static readonly UnityEngine.Color lime = new UnityEngine.Color(0.5f, 1f, 0f, 1f);
    }

    public static void Log(object message) { UnityEngine.Debug.Log(message); }
    public static void Log(object message, UnityEngine.Object context) { UnityEngine.Debug.Log(message, context); }
    public static void Log(object message, UnityEngine.Color color) { UnityEngine.Debug.Log(Tint(message == null ? "Null" : message.ToString(), color)); }

    public static void LogWarning(object message) { UnityEngine.Debug.LogWarning(message); }
    public static void LogWarning(object message, UnityEngine.Object context) { UnityEngine.Debug.LogWarning(message, context); }

    public static void LogError(object message) { UnityEngine.Debug.LogError(message); }
    public static void LogError(object message, UnityEngine.Object context) { UnityEngine.Debug.LogError(message, context); }

    public static void LogFormat(string format, params object[] args) { UnityEngine.Debug.Log(Format(format, args)); }
    public static void LogFormat(string format, UnityEngine.Color color, params object[] args) { UnityEngine.Debug.Log(Tint(Format(format, args), color)); }

    public static void LogWarningFormat(string format, params object[] args) { UnityEngine.Debug.LogWarning(Format(format, args)); }

    /// <summary>
    /// A format with no arguments is logged as it is, so braces in it need no escaping.
    /// </summary>
    private static string Format(string format, object[] args)
    {
        return args == null || args.Length == 0 ? format : string.Format(format, args);
    }

    private static string Tint(string message, UnityEngine.Color color)
    {
        if (!UnityEngine.Application.isEditor)
        {
            return message;
        }
        UnityEngine.Color32 c = color;
        return string.Format("<color=#{0:X2}{1:X2}{2:X2}>{3}</color>", c.r, c.g, c.b, message);
    }
}
