/*
 * Null and emptiness checks for lists, plus a TryFind lookup that reports whether a match exists.
 */
using System;
using System.Collections.Generic;

namespace TelnoTix.Launcher.Extensions
{
     public static class ListExtensions
    {
        public static bool IsNull<T>(this List<T> @this)
        {
            return @this == null;
        }
        
        public static bool IsEmpty<T>(this List<T> @this)
        {
            // Throws on a null list; IsNullOrEmpty avoids this by checking null first.
            return @this.Count == 0;
        }
        
        public static bool IsNullOrEmpty<T>(this List<T> @this)
        {
            return @this.IsNull() || @this.IsEmpty();
        }
        
        public static bool TryFind<T>(this List<T> @this, Predicate<T> match, out T item)
        {
            // FindIndex rather than Find keeps a matched default value apart from no match: for
            // [0, 1] and x == 0 this returns true with item 0.
            var index = @this.FindIndex(match);
            if (index >= 0)
            {
                item = @this[index];
                return true;
            }
            
            item = default;
            return false;
        }
    }
}
