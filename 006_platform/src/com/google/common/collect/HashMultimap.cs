using System;
using System.Collections.Generic;
using java.util;

namespace com.google.common.collect {
	/// <summary>
	/// Maps each key to a set of distinct values. A key is present only while its set is non-empty,
	/// and totalSize counts all key-value pairs.
	/// </summary>
	public sealed class HashMultimap<K, V> {
		private const int DEFAULT_VALUES_PER_KEY = 2;

		/// <summary>
		/// Kept in step by Put and by WrappedSet's Remove and Clear. Every change to a value set
		/// must go through them.
		/// </summary>
		int totalSize = 0;

		private readonly JavaHashMap<K, JavaHashSet<V>> map = new JavaHashMap<K, JavaHashSet<V>>();

		private HashMultimap() {
		}

		public static HashMultimap<K, V> Create() {
			return new HashMultimap<K, V>();
		}

		/// <summary>
		/// Creates the collection of values for a single key.
		/// </summary>
		private JavaHashSet<V> CreateCollection() {
			return new JavaHashSet<V>(JavaHash.GuavaCapacity(DEFAULT_VALUES_PER_KEY));
		}

		/// <summary>
		/// Stores a key-value pair in this multimap. Storing a key-value pair that's already
		/// in the multimap has no effect.
		/// </summary>
		/// <param name="key"> key to store in the multimap </param>
		/// <param name="value"> value to store in the multimap
		/// </param>
		/// <returns> {@code true} if the method increased the size of the multimap, or
		///     {@code false} if the multimap already contained the key-value pair </returns>
		public bool Put(K key, V value) {
			JavaHashSet<V> collection = map.Get(key);
			// A set is created only together with its first value, so an empty set is never stored
			// by Put.
			if (collection == null) {
				collection = CreateCollection();
				collection.Add(value);
				totalSize++;
				map.Put(key, collection);
				return true;
			} else {
				if (collection.Add(value)) {
					totalSize++;
					return true;
				} else {
					return false;
				}
			}
		}

		public System.Collections.Generic.ICollection<V> Get(K key)
		{
			// A live view rather than a copy: it looks the key up on every call, so it reflects
			// later puts and removals. Adding through it creates the key.
			return new WrappedSet (this, key);
		}

		/// <summary>
		/// Returns {@code true} if this multimap contains at least one key-value pair with the key
		/// {@code key}.
		/// </summary>
		/// <param name="key"> the key </param>
		public bool ContainsKey(K key) {
			return map.ContainsKey(key);
		}

		/// <summary>
		/// Returns {@code true} if this multimap contains at least one key-value pair with the key
		/// {@code key} and the value {@code value}.
		/// </summary>
		/// <param name="key"> key to search for in multimap </param>
		/// <param name="value"> value to search for in multimap </param>
		public bool ContainsEntry(K key, V value) {
			JavaHashSet<V> collection = map.Get(key);
			return collection != null && collection.Contains(value);
		}

		/// <summary>
		/// Removes the key-value pair with the key {@code key} and the value {@code value} from
		/// this multimap, if such exists.
		/// </summary>
		/// <param name="key"> key of entry to remove from the multimap </param>
		/// <param name="value"> value of entry to remove the multimap
		/// </param>
		/// <returns> {@code true} if an entry was removed from the multimap </returns>
		public bool Remove(K key, V value) {
			return Get(key).Remove(value);
		}

		private sealed class WrappedSet : System.Collections.Generic.ICollection<V>
		{
			private readonly HashMultimap<K, V> owner;
			private readonly K key;
			internal WrappedSet(HashMultimap<K, V> owner, K key) {
				this.owner = owner;
				this.key = key;
			}
			/// <summary>
			/// Looked up afresh each time because the key's set can be removed and recreated
			/// between calls.
			/// </summary>
			private JavaHashSet<V> Delegate() {
				return owner.map.Get(key);
			}

			public int Count {
				get {
					JavaHashSet<V> collection = Delegate();
					return collection == null ? 0 : collection.Count;
				}
			}
			public bool IsReadOnly {
				get {
					return false;
				}
			}
			public void Add(V item) {
				// ICollection.Add returns void, so whether the pair was new is discarded here.
				owner.Put (key, item);
			}
			public void Clear() {
				JavaHashSet<V> collection = Delegate();
				if (collection == null) {
					return;
				}
				// Subtract before dropping the set, or totalSize would keep counting the removed
				// values.
				owner.totalSize -= collection.Count;
				owner.map.RemoveKey(key);
			}

			public bool Contains(V item) {
				JavaHashSet<V> collection = Delegate();
				return collection != null && collection.Contains(item);
			}

			public  void CopyTo(V[] array, int arrayIndex) {
				foreach (V val in this) {
					array[arrayIndex++]= val;
				}
			}

			public  bool Remove(V item) {
				JavaHashSet<V> collection = Delegate();
				if (collection == null || !collection.Remove(item)) {
					return false;
				}
				owner.totalSize--;
				// Dropping the emptied set keeps ContainsKey and KeySet from reporting a key with
				// no values.
				if (collection.Count == 0) {
					owner.map.RemoveKey(key);
				}
				return true;
			}

			/// <returns> an iterator over the set of values associated with a key or an empty iterator if
			///         no association exists. </returns>
			public  System.Collections.Generic.IEnumerator<V> GetEnumerator() {
				var collection = Delegate();
				return (collection == null) ? System.Linq.Enumerable.Empty<V>().GetEnumerator() : collection.GetEnumerator ();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
			{
				return this.GetEnumerator();
			}
		}

		/// <summary>
		/// Returns the set of distinct keys contained in this multimap.
		/// </summary>
		public System.Collections.Generic.ICollection<K> KeySet() {
			// Copied into a new list, so changing the multimap while iterating the result doesn't
			// disturb it.
			return new List<K>(map.KeySet());
		}

		public int Size() {
			return totalSize;
		}

		public bool IsEmpty() {
			return totalSize == 0;
		}
	}
}
