using System;
using System.Collections.Generic;
using CallersBane.Gameplay;

namespace java.util
{
    /// <summary>
    /// The base map receives KeyHash, so every key is placed by its Java hash value rather than
    /// GetHashCode.
    /// </summary>
    public class JavaHashMap<K, V> : Java8HashMap<K, V>
    {
        // Route key hashing through JavaHash.HashCode so keys get Java-faithful hash values
        // (never value.GetHashCode on a plain reference type).
        private static int KeyHash(K key) => JavaHash.HashCode(key);

        public JavaHashMap() : base(KeyHash, null) { }
        public JavaHashMap(int initialCapacity) : base(KeyHash, initialCapacity, null) { }
        public JavaHashMap(IEnumerable<KeyValuePair<K, V>> m) : base(KeyHash, m, null) { }
    }
}
