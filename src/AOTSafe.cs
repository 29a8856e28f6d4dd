using System;
using System.Collections;

/// <summary>
/// Loops written without generic enumerators, which ahead-of-time compiled players (iOS) cannot
/// always create.
/// </summary>
public static class AOTSafe
{
    /// <summary>
    /// Runs the action on each element of the list, cast to T; a null list runs nothing.
    /// </summary>
    public static void ForEach<T>(IList list, Action<T> action)
    {
        if (list == null)
        {
            return;
        }
        for (int i = 0; i < list.Count; i++)
        {
            action((T)list[i]);
        }
    }
}
