/*
 * A set backed by a JavaHashMap whose keys are the elements and whose values are all the shared
 * Present object, so hashing and iteration order come from that map. Add treats a null result from
 * Put as a new element, relying on every stored value being the non-null Present.
 */
using System;
using System.Collections.Generic;

namespace java.util
{
    public class JavaHashSet<T> : ICollection<T>, IReadOnlyCollection<T>
    {
        private readonly JavaHashMap<T, object> map;

        public JavaHashSet() { map = new JavaHashMap<T, object>(); }
        public JavaHashSet(int initialCapacity) { map = new JavaHashMap<T, object>(initialCapacity); }
        public JavaHashSet(IEnumerable<T> c)
        {
            // The source is copied once so its count is known before sizing. For example, 30 items
            // give (int)(30/0.75)+1 = 41, while 5 items give 7, which is raised to the floor of
            // 16.
            var list = new List<T>(c);
            map = new JavaHashMap<T, object>(Math.Max((int)(list.Count / 0.75f) + 1, 16));
            foreach (var t in list) Add(t);
        }

        /// <summary>Guava-style Sets.newHashSet(elements...): a set sized with Maps.capacity holding the given elements.</summary>
        public static JavaHashSet<T> Of(params T[] elements)
        {
            // For example, 6 elements ask for 6 + 6/3 = 8 slots; duplicates among the elements
            // collapse to one.
            var s = new JavaHashSet<T>(JavaHash.GuavaCapacity(elements.Length));
            foreach (var e in elements) s.Add(e);
            return s;
        }

        static readonly object Present = new object();

        public bool Add(T item) => map.Put(item, Present) == null;
        void ICollection<T>.Add(T item) { Add(item); }
        public bool AddAll(IEnumerable<T> items) { var changed = false; foreach (var i in items) changed |= Add(i); return changed; }

        public bool Contains(T item) => map.ContainsKey(item);
        public bool Remove(T item) => map.RemoveKey(item) != null;
        public void Clear() => map.Clear();
        public int Count => map.Count;
        public bool IsEmpty() => map.Count == 0;
        public bool IsReadOnly => false;
        public void CopyTo(T[] array, int arrayIndex) { foreach (var t in this) array[arrayIndex++] = t; }

        public IEnumerator<T> GetEnumerator() => map.KeySet().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
