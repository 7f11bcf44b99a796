using System;
using System.Collections.Generic;

namespace java.util
{
    public static class JavaLists
    {
        /// <summary>
        /// Java List.get — returns list[index], throwing with the "Index: {0}, Size: {1}" message when index is past the end.
        /// </summary>
        public static T Get<T>(this IList<T> list, int index)
        {
            // Only the upper end is checked here; a negative index reaches the indexer and throws
            // whatever that list throws.
            if (index >= list.Count)
                throw new ArgumentOutOfRangeException(null, "Index: " + index + ", Size: " + list.Count);
            return list[index];
        }
    }
}
