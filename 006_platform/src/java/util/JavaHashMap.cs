using System;
using System.Collections.Generic;
using CallersBane.Gameplay;

namespace java.util
{
    /// <summary>
    /// The base map receives KeyHash, so every key is placed by its Java hash value rather than
    /// GetHashCode.
    /// </summary>
    public class JavaHashMap<K, V> : Java8HashMap<K, V>, IReadOnlyDictionary<K, V>
    {
        // Route key hashing through JavaHash.HashCode so keys get Java-faithful hash values
        // (never value.GetHashCode on a plain reference type).
        private static int KeyHash(K key) => JavaHash.HashCode(key);

        public JavaHashMap() : base(KeyHash, null) { }
        public JavaHashMap(int initialCapacity) : base(KeyHash, initialCapacity, null) { }
        public JavaHashMap(IEnumerable<KeyValuePair<K, V>> m) : base(KeyHash, m, null) { }

        // A Java map: the JSON writer and other map readers see it as one.
        V IReadOnlyDictionary<K, V>.this[K key] => Get(key);
        IEnumerable<K> IReadOnlyDictionary<K, V>.Keys => KeySet();
        IEnumerable<V> IReadOnlyDictionary<K, V>.Values => ValuesInOrder();
        bool IReadOnlyDictionary<K, V>.TryGetValue(K key, out V value) { value = Get(key); return ContainsKey(key); }
    }
}
