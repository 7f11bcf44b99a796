/*
 * Counts occurrences per key in a JavaHashMap; keys never counted read as 0.
 */
using System.Collections;
using System.Collections.Generic;
using java.util;

namespace battle.util
{
    public class FrequencyTable<E> : IEnumerable<E>
    {
        internal readonly JavaHashMap<E, int> map = new JavaHashMap<E, int>();

        public void Increment(E type)
        {
            if (map.ContainsKey(type))
            {
                map.Put(type, map.Get(type) + 1);
                return;
            }
            map.Put(type, 1);
        }

        public void Decrement(E type)
        {
            if (map.ContainsKey(type))
            {
                map.Put(type, map.Get(type) - 1);
                return;
            }
            // Decrementing an unseen key stores -1, so counts can go negative.
            map.Put(type, -1);
        }

        public int Get(E type)
        {
            if (map.ContainsKey(type))
            {
                return map.Get(type);
            }
            return 0;
        }

        /// <summary>
        /// Entries are never removed, even at zero, so Size and enumeration cover every key ever
        /// incremented or decremented.
        /// </summary>
        public int Size()
        {
            return map.Count;
        }

        public IEnumerator<E> GetEnumerator()
        {
            return map.KeySet().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
