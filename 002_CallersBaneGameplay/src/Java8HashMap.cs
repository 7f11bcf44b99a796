using System;
using System.Collections;
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    /// <summary>
    /// A hash map laid out as Java 8's HashMap: a power-of-two table of chained buckets, the key's
    /// hash spread as h ^ (h >>> 16), new entries appended at the end of their chain and the table
    /// doubled past three quarters full with each chain split in order. Enumeration walks the
    /// buckets in table order, so it gives the keys in the order the Java code saw them.
    /// </summary>
    public class Java8HashMap<K, V> : IEnumerable<KeyValuePair<K, V>>
    {
        private sealed class Node
        {
            internal readonly int hash;
            internal readonly K key;
            internal V value;
            internal Node next;

            internal Node(int hash, K key, V value) { this.hash = hash; this.key = key; this.value = value; }
        }

        private const int DefaultCapacity = 16;
        private const int MaximumCapacity = 1 << 30;

        private readonly Func<K, int> hashCode;
        private readonly IEqualityComparer<K> comparer;
        private Node[] table;
        private int threshold;
        private int size;

        public Java8HashMap(Func<K, int> hashCode, IEqualityComparer<K> comparer)
        {
            this.hashCode = hashCode;
            this.comparer = comparer ?? EqualityComparer<K>.Default;
        }

        public Java8HashMap(Func<K, int> hashCode, int initialCapacity, IEqualityComparer<K> comparer) : this(hashCode, comparer)
        {
            if (initialCapacity < 0)
                throw new ArgumentException("Illegal initial capacity: " + initialCapacity);
            threshold = TableSizeFor(initialCapacity);
        }

        public Java8HashMap(Func<K, int> hashCode, IEnumerable<KeyValuePair<K, V>> entries, IEqualityComparer<K> comparer) : this(hashCode, comparer)
        {
            var list = new List<KeyValuePair<K, V>>(entries);
            if (list.Count > 0)
                threshold = TableSizeFor((int)(list.Count / 0.75f + 1.0f));
            foreach (var e in list)
                Put(e.Key, e.Value);
        }

        public int Count => size;

        private static int TableSizeFor(int cap)
        {
            int n = cap - 1;
            n |= (int)((uint)n >> 1);
            n |= (int)((uint)n >> 2);
            n |= (int)((uint)n >> 4);
            n |= (int)((uint)n >> 8);
            n |= (int)((uint)n >> 16);
            return (n < 0) ? 1 : (n >= MaximumCapacity) ? MaximumCapacity : n + 1;
        }

        private int Hash(K key)
        {
            if (key == null)
                return 0;
            int h = hashCode(key);
            return h ^ (int)((uint)h >> 16);
        }

        private Node Find(K key)
        {
            if (table == null)
                return null;
            int hash = Hash(key);
            for (Node e = table[(table.Length - 1) & hash]; e != null; e = e.next)
            {
                if (e.hash == hash && comparer.Equals(e.key, key))
                    return e;
            }
            return null;
        }

        /// <summary>Sets the key's value and returns the value it had before (default when new).</summary>
        public V Put(K key, V value)
        {
            if (table == null)
                Resize();
            int hash = Hash(key);
            int i = (table.Length - 1) & hash;
            Node last = null;
            int chain = 0;
            for (Node e = table[i]; e != null; e = e.next, chain++)
            {
                if (e.hash == hash && comparer.Equals(e.key, key))
                {
                    V old = e.value;
                    e.value = value;
                    return old;
                }
                last = e;
            }
            Node node = new Node(hash, key, value);
            if (last == null)
                table[i] = node;
            else
                last.next = node;
            // A chain grown past eight makes Java grow a table smaller than 64 instead of
            // turning the bucket into a tree (a tree bucket keeps its chain order here).
            bool longChain = chain >= 8 && table.Length < 64;
            if (longChain)
                Resize();
            if (++size > threshold)
                Resize();
            return default(V);
        }

        public V Get(K key)
        {
            Node e = Find(key);
            return e == null ? default(V) : e.value;
        }

        public bool ContainsKey(K key) => Find(key) != null;

        /// <summary>Removes the key and returns the value it had (default when absent).</summary>
        public V RemoveKey(K key)
        {
            if (table == null)
                return default(V);
            int hash = Hash(key);
            int i = (table.Length - 1) & hash;
            Node prev = null;
            for (Node e = table[i]; e != null; prev = e, e = e.next)
            {
                if (e.hash == hash && comparer.Equals(e.key, key))
                {
                    if (prev == null)
                        table[i] = e.next;
                    else
                        prev.next = e.next;
                    size--;
                    return e.value;
                }
            }
            return default(V);
        }

        public bool Remove(K key)
        {
            if (Find(key) == null)
                return false;
            RemoveKey(key);
            return true;
        }

        public void Clear()
        {
            if (table != null && size > 0)
            {
                Array.Clear(table, 0, table.Length);
                size = 0;
            }
        }

        private void Resize()
        {
            Node[] oldTab = table;
            int oldCap = oldTab == null ? 0 : oldTab.Length;
            int newCap;
            if (oldCap > 0)
            {
                if (oldCap >= MaximumCapacity)
                {
                    threshold = int.MaxValue;
                    return;
                }
                newCap = oldCap << 1;
            }
            else
            {
                newCap = threshold > 0 ? threshold : DefaultCapacity;
            }
            threshold = newCap < MaximumCapacity ? (int)(newCap * 0.75f) : int.MaxValue;
            Node[] newTab = new Node[newCap];
            table = newTab;
            if (oldTab == null)
                return;
            for (int j = 0; j < oldCap; j++)
            {
                // Each chain splits into the entries that stay at j and those that move to
                // j + oldCap, both keeping their order.
                Node loHead = null, loTail = null, hiHead = null, hiTail = null;
                for (Node e = oldTab[j]; e != null; )
                {
                    Node next = e.next;
                    e.next = null;
                    if ((e.hash & oldCap) == 0)
                    {
                        if (loTail == null) loHead = e; else loTail.next = e;
                        loTail = e;
                    }
                    else
                    {
                        if (hiTail == null) hiHead = e; else hiTail.next = e;
                        hiTail = e;
                    }
                    e = next;
                }
                newTab[j] = loHead;
                newTab[j + oldCap] = hiHead;
            }
        }

        /// <summary>The keys in iteration order, as a new list.</summary>
        public List<K> KeySet()
        {
            var keys = new List<K>(size);
            foreach (var e in this)
                keys.Add(e.Key);
            return keys;
        }

        /// <summary>The values in iteration order, as a new list.</summary>
        public List<V> ValuesInOrder()
        {
            var values = new List<V>(size);
            foreach (var e in this)
                values.Add(e.Value);
            return values;
        }

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            if (table == null)
                yield break;
            Node[] tab = table;
            for (int i = 0; i < tab.Length; i++)
            {
                for (Node e = tab[i]; e != null; e = e.next)
                    yield return new KeyValuePair<K, V>(e.key, e.value);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
