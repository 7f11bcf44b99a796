using System;
using System.Collections;
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    /// <summary>
    /// Iteration order matching Java's HashMap, for code whose results depend on the order
    /// in which the original Java code enumerated its keys.
    /// </summary>
    public static class JavaHashOrder
    {
        /// <summary>Java HashMap's power-of-two table for a map holding this many entries.</summary>
        public static int Capacity(int size)
        {
            int capacity = 16;
            // The table doubles whenever the size is over three quarters of it. For example, 12
            // entries fit in 16, but 13 need 32.
            while (size > (capacity * 3) / 4)
            {
                capacity *= 2;
            }
            return capacity;
        }

        /// <summary>
        /// The distinct keys of insertions, in Java HashMap iteration order.
        /// Keys are distinct by the caller's equivalence (a HashMap keeps the first instance).
        /// </summary>
        public static List<T> Order<T>(IList<T> insertionOrder, Func<T, int> javaHashCode)
        {
            // Each key is hashed with the caller's Java hash. Its place in the Java table, not the
            // order of insertion, decides the order it comes out in.
            Java8HashMap<T, bool> map = new Java8HashMap<T, bool>(javaHashCode, DistinctKeys<T>());
            foreach (T key in insertionOrder)
            {
                map.Put(key, true);
            }
            return new List<T>(map.KeySet());
        }

        // Reference types are distinct by reference, value types by value.
        internal static IEqualityComparer<T> DistinctKeys<T>()
        {
            return typeof(T).IsValueType
                ? (IEqualityComparer<T>)EqualityComparer<T>.Default
                : (IEqualityComparer<T>)ReferenceKeyComparer<T>.Instance;
        }

        /// <summary>Java Long.hashCode: (int)(v ^ (v >>> 32)).</summary>
        public static int LongHashCode(long v)
        {
            // The unsigned shift matches Java's >>>, so no sign bits are dragged in. For example,
            // -1 gives (int)(-1 ^ 0xFFFFFFFF), which is 0.
            return (int)(v ^ (long)(((ulong)v) >> 32));
        }

        /// <summary>java String.hashCode: h = 31 * h + c per UTF-16 code unit.</summary>
        public static int StringHashCode(string s)
        {
            unchecked
            {
                int hash = 0;
                foreach (char c in s)
                {
                    // This runs unchecked so that it wraps the way Java's int arithmetic does. The
                    // loop reads UTF-16 code units, so a surrogate pair adds two steps.
                    hash = (31 * hash) + c;
                }
                return hash;
            }
        }
    }
}
