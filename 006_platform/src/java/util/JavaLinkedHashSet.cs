using System;
using System.Collections.Generic;

namespace java.util
{
    /// <summary>
    /// Insertion-ordered HashSet: enumeration gives the elements in the order they were first
    /// added; adding an element again keeps its place.
    /// </summary>
    public class JavaLinkedHashSet<T> : ISet<T>, IReadOnlyCollection<T>
    {
        /// <summary>
        /// Set membership is held as the map's keys; the bool values carry no meaning.
        /// </summary>
        private readonly JavaLinkedHashMap<T, bool> map = new JavaLinkedHashMap<T, bool>();

        public JavaLinkedHashSet() { }
        public JavaLinkedHashSet(IEnumerable<T> c) { UnionWith(c); }

        public bool Add(T item)
        {
            // Checking first makes a repeated add return false and leave the map untouched, so the
            // element keeps its first position.
            if (map.ContainsKey(item)) return false;
            map.Put(item, true);
            return true;
        }
        void ICollection<T>.Add(T item) { Add(item); }

        public bool Contains(T item) => map.ContainsKey(item);
        public bool Remove(T item) => map.Remove(item);
        public void Clear() => map.Clear();
        public int Count => map.Count;
        public bool IsEmpty() => map.Count == 0;
        public bool IsReadOnly => false;
        /// <summary>
        /// Elements are written in insertion order, starting at arrayIndex.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex) { foreach (var t in this) array[arrayIndex++] = t; }

        public IEnumerator<T> GetEnumerator() => map.Keys.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public void UnionWith(IEnumerable<T> other) { foreach (var t in other) Add(t); }
        public void ExceptWith(IEnumerable<T> other) { foreach (var t in other) Remove(t); }
        public void IntersectWith(IEnumerable<T> other)
        {
            // other is read once into a HashSet, so membership tests are fast and a one-pass
            // sequence still works.
            var keep = new HashSet<T>(other);
            // Iterates a copy so the set is not changed while its own keys are being enumerated.
            foreach (var t in new List<T>(this)) if (!keep.Contains(t)) Remove(t);
        }
        public void SymmetricExceptWith(IEnumerable<T> other)
        {
            // other is de-duplicated first: with other = {a, a} and a in the set, a would
            // otherwise be removed and then added back. Elements added here go to the end of the
            // order.
            foreach (var t in new HashSet<T>(other)) if (!Remove(t)) Add(t);
        }

        // The comparisons are answered by a HashSet of the same elements.
        private HashSet<T> View() => new HashSet<T>(this);
        public bool IsSubsetOf(IEnumerable<T> other) => View().IsSubsetOf(other);
        public bool IsSupersetOf(IEnumerable<T> other) => View().IsSupersetOf(other);
        public bool IsProperSubsetOf(IEnumerable<T> other) => View().IsProperSubsetOf(other);
        public bool IsProperSupersetOf(IEnumerable<T> other) => View().IsProperSupersetOf(other);
        public bool Overlaps(IEnumerable<T> other) => View().Overlaps(other);
        public bool SetEquals(IEnumerable<T> other) => View().SetEquals(other);
    }
}
