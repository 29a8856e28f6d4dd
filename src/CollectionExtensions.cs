using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Small helpers on lists and dictionaries.
/// </summary>
public static class CollectionExtensions
{
    private static readonly Random ShuffleRandom = new Random();

    /// <summary>
    /// Fisher-Yates shuffle in place. Not replayable: anything that must replay draws from the
    /// board's Match3.Random instead.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list)
    {
        lock (ShuffleRandom)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = ShuffleRandom.Next(i + 1);
                T swap = list[i];
                list[i] = list[j];
                list[j] = swap;
            }
        }
    }

    /// <summary>
    /// The keys in sorted order, whatever order the dictionary holds them in.
    /// </summary>
    public static List<TKey> GetDeterministicallyOrderedKeys<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
    {
        List<TKey> keys = dictionary.Keys.ToList();
        keys.Sort();
        return keys;
    }

    public static string ToCommaSeparatedString<TKey, TValue>(this Dictionary<TKey, TValue> dictionary)
    {
        return string.Join(", ", dictionary.Select(pair => pair.Key + ": " + pair.Value).ToArray());
    }

    public static string ToCommaSeparatedString<T>(this IEnumerable<T> items)
    {
        return string.Join(", ", items.Select(item => item == null ? "null" : item.ToString()).ToArray());
    }

    /// <summary>
    /// The items last to first, read by index without copying the list.
    /// </summary>
    public static IEnumerable<T> FastReverse<T>(this IList<T> list)
    {
        for (int i = list.Count - 1; i >= 0; i--)
        {
            yield return list[i];
        }
    }
}
