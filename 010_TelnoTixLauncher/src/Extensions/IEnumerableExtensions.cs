/*
 * Null-tolerant sequence helpers: Safe turns a null sequence into an empty one, so IsNotEmpty
 * returns false for null instead of throwing.
 */
using System.Collections.Generic;
using System.Linq;

namespace TelnoTix.Launcher.Extensions;

public static class IEnumerableExtensions
{
    public static IEnumerable<T> Safe<T>(this IEnumerable<T> source)
    {
        if (source is null)
        {
            yield break;
        }

        foreach (var e in source)
        {
            yield return e;
        }
    }

    public static bool IsNotEmpty<T>(this IEnumerable<T> @this)
    {
        return @this.Safe().Any();
    }
}
