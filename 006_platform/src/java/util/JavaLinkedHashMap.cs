/*
 * Keeps an insertion-ordered map in two structures that must stay in step: a Dictionary from each
 * key to its list node, and a linked list of the pairs in insertion order. Lookups go through the
 * dictionary, while enumeration, Keys, Values, Count and CopyTo read the list. Keys use the
 * default .NET equality comparer, and a null key throws from the Dictionary.
 */
using System;
using System.Collections.Generic;

namespace java.util
{
    /// <summary>
    /// Insertion-ordered HashMap.
    /// put(existing key) replaces the value in place and keeps the original insertion position.
    /// removeKey on missing key returns null and does not corrupt the ordered list.
    /// </summary>
    public class JavaLinkedHashMap<K, V> : IDictionary<K, V>, IReadOnlyDictionary<K, V>
    {
        private readonly Dictionary<K, LinkedListNode<KeyValuePair<K, V>>> index;
        private readonly LinkedList<KeyValuePair<K, V>> order = new LinkedList<KeyValuePair<K, V>>();

        public JavaLinkedHashMap() { index = new Dictionary<K, LinkedListNode<KeyValuePair<K, V>>>(); }
        public JavaLinkedHashMap(IEnumerable<KeyValuePair<K, V>> m) : this() { foreach (var kv in m) Put(kv.Key, kv.Value); }

        public V Put(K key, V value)
        {
            if (index.TryGetValue(key, out var node))
            {
                var prev = node.Value.Value;
                // The same list node is reused, so the dictionary entry needs no update.
                node.Value = new KeyValuePair<K, V>(key, value);
                return prev;
            }
            // A new key goes to the list's tail and its node is stored, so RemoveKey can unlink it
            // without searching. This default(V) return, like a missing Get, looks the same as a
            // stored default value.
            index[key] = order.AddLast(new KeyValuePair<K, V>(key, value));
            return default(V);
        }

        public V Get(K key) { return index.TryGetValue(key, out var n) ? n.Value.Value : default(V); }

        public V RemoveKey(K key)
        {
            if (!index.TryGetValue(key, out var n)) return default(V);
            index.Remove(key);
            order.Remove(n);
            return n.Value.Value;
        }

        public bool ContainsKey(K key) { return index.ContainsKey(key); }
        /// <summary>
        /// Checks the key first, so removal is reported correctly even when the stored value is
        /// default(V), which RemoveKey's return cannot show.
        /// </summary>
        public bool Remove(K key) { if (!index.ContainsKey(key)) return false; RemoveKey(key); return true; }
        /// <summary>
        /// The getter throws KeyNotFoundException for a missing key, unlike Get; the setter goes
        /// through Put, so an existing key keeps its position.
        /// </summary>
        public V this[K key] { get { return index[key].Value.Value; } set { Put(key, value); } }

        public ICollection<K> Keys
        {
            // Builds a fresh list in insertion order on each read; changing the list does not
            // affect the map.
            get { var l = new List<K>(); foreach (var kv in order) l.Add(kv.Key); return l; }
        }

        public ICollection<V> Values
        {
            get { var l = new List<V>(); foreach (var kv in order) l.Add(kv.Value); return l; }
        }

        IEnumerable<K> IReadOnlyDictionary<K, V>.Keys => Keys;
        IEnumerable<V> IReadOnlyDictionary<K, V>.Values => Values;
        public int Count => order.Count;
        public bool IsReadOnly => false;

        public void Add(K key, V value)
        {
            if (index.ContainsKey(key)) throw new ArgumentException("An item with the same key has already been added.");
            Put(key, value);
        }

        public bool TryGetValue(K key, out V value)
        {
            bool ok = index.TryGetValue(key, out var n);
            value = ok ? n.Value.Value : default(V);
            return ok;
        }

        public void Add(KeyValuePair<K, V> item) { Add(item.Key, item.Value); }
        public void Clear() { index.Clear(); order.Clear(); }
        public bool Contains(KeyValuePair<K, V> item) { return TryGetValue(item.Key, out var v) && EqualityComparer<V>.Default.Equals(v, item.Value); }
        public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex) { order.CopyTo(array, arrayIndex); }
        public bool Remove(KeyValuePair<K, V> item) { return Contains(item) && Remove(item.Key); }
        public IEnumerator<KeyValuePair<K, V>> GetEnumerator() { return order.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
