/*
 * Adds to a dictionary without throwing on duplicate keys. Every overload passes its pair to
 * AddSafe, which keeps the first value stored for a key and skips later ones without error.
 */
using System.Collections.Generic;

namespace TelnoTix.Launcher.Extensions;

public static class DictionaryExtensions
{
    public static void AddSafe<TKey, TValue>(this Dictionary<TKey, TValue> @this, TKey key, TValue value)
    {
        if (@this.ContainsKey(key) == false)
        {
            @this.Add(key, value);
        }
    }

    /// <summary>
    /// Takes a KeyValuePair, which also lets collection initializers accept pairs; a duplicate key
    /// is ignored rather than throwing as Dictionary.Add would.
    /// </summary>
    public static void Add<TKey, TValue>(this Dictionary<TKey, TValue> @this, KeyValuePair<TKey, TValue> pair)
    {
        @this.AddSafe(pair.Key, pair.Value);
    }

    public static void Add<TKey, TValue>(this Dictionary<TKey, TValue> @this, (TKey key, TValue value) pair)
    {
        @this.AddSafe(pair.key, pair.value);
    }

    public static void AddRange<TKey, TValue>(this Dictionary<TKey, TValue> @this, params KeyValuePair<TKey, TValue>[] pairs)
    {
        foreach (var valuePair in pairs)
        {
            @this.AddSafe(valuePair.Key, valuePair.Value);
        }
    }

    /// <summary>
    /// Pairs are applied in order, so AddRange(("a", 1), ("a", 2)) leaves "a" mapped to 1.
    /// </summary>
    public static void AddRange<TKey, TValue>(this Dictionary<TKey, TValue> @this, params (TKey key, TValue value)[] pairs)
    {
        foreach (var tuple in pairs)
        {
            @this.AddSafe(tuple.key, tuple.value);
        }
    }
}
