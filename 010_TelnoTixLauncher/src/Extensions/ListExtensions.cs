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
            return @this.Count == 0;
        }
        
        public static bool IsNullOrEmpty<T>(this List<T> @this)
        {
            return @this.IsNull() || @this.IsEmpty();
        }
        
        public static bool TryFind<T>(this List<T> @this, Predicate<T> match, out T item)
        {
            item = @this.Find(match);
            if (item is not null)
            {
                return true;
            }
            
            item = default;
            return false;
        }
    }
}
