/*
 * Keeps a one-to-one map between keys and values that can be searched from either side. Each
 * BiEntry node sits in two chained hash tables at once, linked by nextInKToVBucket in the key
 * table and nextInVToKBucket in the value table, and both tables share one size and one mask. Put
 * and ForcePut look up both sides, unlink clashing entries with Delete, link the new one with
 * Insert, and then let RehashIfNecessary double both tables.
 */
using System;
using System.Collections.Generic;
using java.util;
using java.lang;

namespace com.google.common.collect
{
	/// <summary>
	/// A bimap backed by two hash tables. This implementation allows null keys
	/// and values.
	/// </summary>
	public sealed class HashBiMap<K, V>
	{
		private class BiEntry
		{
			/// <summary>
			/// Hashes are stored already smeared, so lookups and rehashing never recompute them.
			/// </summary>
			internal readonly K key;
			internal readonly int keyHash;
			internal readonly V value;
			internal readonly int valueHash;

			internal HashBiMap<K, V>.BiEntry nextInKToVBucket;
			internal HashBiMap<K, V>.BiEntry nextInVToKBucket;

			internal BiEntry(K key, int keyHash, V value, int valueHash)
			{
				this.key = key;
				this.keyHash = keyHash;
				this.value = value;
				this.valueHash = valueHash;
			}
		}

		/// <summary>
		/// A load factor of 1.0 lets the entry count reach the bucket count before
		/// RehashIfNecessary grows the tables.
		/// </summary>
		private const double LOAD_FACTOR = 1.0;

		private const int MAX_TABLE_SIZE = 1 << 30;

		/// <summary>
		/// Constructs a new empty bimap with a specific expected size.
		/// </summary>
		/// <param name="expectedSize"> the expected number of entries </param>
		/// <exception cref="System.ArgumentException"> if the specified expected size is negative </exception>
		private HashBiMap(int expectedSize) {
			this.Init(expectedSize);
		}

		/// <summary>
		/// Returns a new, empty <tt>HashBiMap</tt> with an expected size of 16.
		/// </summary>
		public static HashBiMap<K, V> Create() {
			return new HashBiMap<K, V>(16);
		}

		public static HashBiMap<K, V> Create(int expectedSize) {
			return new HashBiMap<K, V>(expectedSize);
		}
			
		private void Init(int expectedSize) {
			if (expectedSize < 0) {
				throw new System.ArgumentException("expectedSize must be >= 0 but was " + expectedSize);
			}

			// Both tables get the same length, so one mask serves both; an expected size of 16
			// gives 16 buckets and mask 15.
			int tableSize = ClosedTableSize(expectedSize, LOAD_FACTOR);
			this.hashTableKToV = new HashBiMap<K, V>.BiEntry[tableSize];
			this.hashTableVToK = new HashBiMap<K, V>.BiEntry[tableSize];
			this.mask = tableSize - 1;
			this.size = 0;
		}

		/// <summary>
		/// Finds the smallest power of two >= <tt>expectedEntries</tt>.
		/// </summary>
		private static int ClosedTableSize(int expectedEntries, double loadFactor) {
			// Round down to the nearest power of 2.
			expectedEntries = System.Math.Max(expectedEntries, 2);
			// Examples: 16 stays 16; 17 becomes 16 and then doubles to 32; 0 and 1 are lifted to
			// 2. Doubling past 1 << 30 overflows to a negative value, which is replaced by
			// MAX_TABLE_SIZE.
			int tableSize = HighestOneBit(expectedEntries);
			// Check to make sure that we will not exceed the maximum load factor.
			if (expectedEntries > (int) (loadFactor * tableSize)) {
				tableSize <<= 1;
				return (tableSize > 0) ? tableSize : MAX_TABLE_SIZE;
			}
			return tableSize;
		}

		private static int HighestOneBit(int i) {
			// Copies the top set bit into every lower bit, then subtracts the value shifted right,
			// leaving only that top bit: 20 (10100) becomes 31 (11111), and 31 - 15 = 16.
			i |= (i >> 1);
			i |= (i >> 2);
			i |= (i >> 4);
			i |= (i >> 8);
			i |= (i >> 16);
			return i - ((int)((uint)i >> 1));
		}

		internal static int Smear(int hashCode) {
			// Multiplying, rotating left by 15 and multiplying again spreads the high bits of the
			// hash code into the low bits that the mask keeps.
			uint h = (uint) (hashCode * unchecked((int)0xcc9e2d51));
			h = (h << 15) | (h >> 17);
			return (int) h * 0x1b873593;
		}

		private static int Hash(object o) {
		// A null key or value hashes as 0, which gives nulls a bucket.
		return Smear(o == null ? 0 : JavaHash.HashCode(o));
		}

		private void Delete(HashBiMap<K, V>.BiEntry entry) {
			// The entry must be linked in both tables: neither loop has an end test, and each
			// stops only when it reaches the entry itself.
			int keyBucket = entry.keyHash & mask;
			HashBiMap<K, V>.BiEntry prevBucketEntry = null;
			for (HashBiMap<K, V>.BiEntry bucketEntry = hashTableKToV[keyBucket];; prevBucketEntry = bucketEntry, bucketEntry = bucketEntry.nextInKToVBucket) {

				if (bucketEntry == entry) {
					if (prevBucketEntry == null) {
						hashTableKToV[keyBucket] = entry.nextInKToVBucket;
					} else {
						prevBucketEntry.nextInKToVBucket = entry.nextInKToVBucket;
					}
					break;
				}
			}
			int valueBucket = entry.valueHash & mask;
			prevBucketEntry = null;
			for (HashBiMap<K, V>.BiEntry bucketEntry = hashTableVToK[valueBucket];; prevBucketEntry = bucketEntry, bucketEntry = bucketEntry.nextInVToKBucket) {
				if (bucketEntry == entry) {
					if (prevBucketEntry == null) {
						hashTableVToK[valueBucket] = entry.nextInVToKBucket;
					} else {
						prevBucketEntry.nextInVToKBucket = entry.nextInVToKBucket;
					}
					break;
				}
			}
			this.size--;
		}

		private void Insert(HashBiMap<K, V>.BiEntry entry) {
			int keyBucket = entry.keyHash & mask;
			// New entries are pushed at the head of each chain; Insert does not look for
			// duplicates, so callers remove any clashing entry first.
			entry.nextInKToVBucket = hashTableKToV[keyBucket];
			hashTableKToV[keyBucket] = entry;

			int valueBucket = entry.valueHash & mask;
			entry.nextInVToKBucket = hashTableVToK[valueBucket];
			hashTableVToK[valueBucket] = entry;

			this.size++;
		}

		private HashBiMap<K, V>.BiEntry SeekByKey(K key, int keyHash) {
			for (HashBiMap<K, V>.BiEntry entry = hashTableKToV[keyHash & mask]; entry != null; entry = entry.nextInKToVBucket) {
				if (keyHash == entry.keyHash && KeyEq.Equals(key, entry.key)) {
					return entry;
				}
			}

			return null;
		}

		private HashBiMap<K, V>.BiEntry SeekByValue(V value, int valueHash) {
			for (HashBiMap<K, V>.BiEntry entry = hashTableVToK[valueHash & mask]; entry != null; entry = entry.nextInVToKBucket) {
				if (valueHash == entry.valueHash && ValueEq.Equals(value, entry.value)) {
					return entry;
				}

			}
			return null;
		}

		/// <exception cref="System.ArgumentException"> if the value is already bound to another key </exception>
		public V Put(K key, V value) {
			return Put(key, value, false);
		}

		public V ForcePut(K key, V value) {
			return Put(key, value, true);
		}

		private V Put(K key, V value, bool force) {
			int keyHash = Hash(key);
			int valueHash = Hash(value);

			HashBiMap<K, V>.BiEntry oldEntryForKey = SeekByKey(key, keyHash);
			// Re-putting an equal pair returns early and changes nothing.
			if (oldEntryForKey != null && valueHash == oldEntryForKey.valueHash && ValueEq.Equals(value, oldEntryForKey.value)) {
				return value;
			}

			// Any entry found here belongs to a different key, because a match on this key has
			// already returned. The lookups and the throw come before any change, so a failed Put
			// leaves the map as it was.
			HashBiMap<K, V>.BiEntry oldEntryForValue = SeekByValue(value, valueHash);
			if (oldEntryForValue != null) {
				if (force) {
					// For example, with a→1 and b→2, ForcePut(a, 2) removes b→2 here and a→1
					// below, inserts a→2 and returns 1, whereas Put(a, 2) throws.
					Delete(oldEntryForValue);
				} else {
					throw new System.ArgumentException("value already present: " + JString.ValueOf(value));
				}
			}

			HashBiMap<K, V>.BiEntry newEntry = new HashBiMap<K, V>.BiEntry(key, keyHash, value, valueHash);
			if (oldEntryForKey != null) {
				Delete(oldEntryForKey);
			}
			Insert(newEntry);
			RehashIfNecessary();
			return (oldEntryForKey == null) ? default(V) : oldEntryForKey.value;
		}

		public K InverseRemove(V value) {
			int valueHash = Hash(value);
			HashBiMap<K, V>.BiEntry entry = SeekByValue(value, valueHash);
			// default(K) comes back both for an absent value and for one mapped to a null or
			// default key; ContainsValue tells the two apart.
			if (entry == null) {
				return default(K);
			} else {
				Delete(entry);
				return entry.key;
			}
		}

		public V Remove(K key) {
			int keyHash = Hash(key);
			HashBiMap<K, V>.BiEntry entry = SeekByKey(key, keyHash);
			if (entry == null) {
				return default(V);
			} else {
				Delete(entry);
				return entry.value;
			}
		}

		private void RehashIfNecessary() {
			HashBiMap<K, V>.BiEntry[] oldBucketsKToV = hashTableKToV;
			// Grows only while size exceeds the table length and the length is below
			// MAX_TABLE_SIZE; at that limit the chains simply lengthen.
			if (size > (1.0 * oldBucketsKToV.Length) && oldBucketsKToV.Length < MAX_TABLE_SIZE) {
				int newTableSize = oldBucketsKToV.Length * 2;
				this.hashTableKToV = new HashBiMap<K, V>.BiEntry[newTableSize];
				this.hashTableVToK = new HashBiMap<K, V>.BiEntry[newTableSize];
				this.mask = newTableSize - 1;
				// Size is reset because each Insert below counts its entry back in.
				this.size = 0;

				for (int i = 0; i < oldBucketsKToV.Length; i++) {
					// Only the key-side chains are walked, since each entry appears there exactly
					// once. Insert rewrites both of an entry's links, which is why the next
					// pointer is saved first and the old value-side chains can be dropped.
					for (HashBiMap<K, V>.BiEntry entry = oldBucketsKToV[i]; entry != null;) {
						HashBiMap<K, V>.BiEntry nextEntry = entry.nextInKToVBucket;
						Insert(entry);
						entry = nextEntry;
					}
				}
			}
		}

		/// <summary>
		/// the array of each hashtable buckets.
		/// </summary>
		private HashBiMap<K, V>.BiEntry[] hashTableKToV;

		private HashBiMap<K, V>.BiEntry[] hashTableVToK;

		/// <summary>
		/// the number of key-value pairs in this HashBiMap.
		/// </summary>
		private int size;

		/// <summary>
		/// the current mask for computing bucket indices from hashes. Always one less than a power of 2.
		/// </summary>
		private int mask;

		public int Count {
			get {
				return size;
			}
		}

		public List<K> KeySet() {
			List<K> list = new List<K>(this.size);
			// Keys come out in bucket order as a new list, so later changes to the map do not
			// affect it.
			foreach (BiEntry bucket in hashTableKToV) {
			for (BiEntry entry = bucket; entry != null; entry = entry.nextInKToVBucket) {
				list.Add(entry.key);
				}
			}
		return list;
		}

		public bool ContainsKey(K key) {
			return SeekByKey(key, Hash(key)) != null;
		}

		public bool ContainsValue(V value) {
			return SeekByValue(value, Hash(value)) != null;
		}

		/// <returns> the value to which the specified key is mapped, or <tt>null</tt> if this map contains
		///         no mapping for the key.
		/// </returns>
		public V Get(K key) {
			HashBiMap<K, V>.BiEntry entry = SeekByKey(key, Hash(key));
			return (entry == null) ? default(V) : entry.value;
		}

		public K InverseGet(V value) {
			HashBiMap<K, V>.BiEntry entry = SeekByValue(value, Hash(value));
			return (entry == null) ? default(K) : entry.key;
		}

		static HashBiMap ()
		{
			// Key and value equality use the types' default comparers, set once per closed generic
			// type.
			KeyEq = System.Collections.Generic.EqualityComparer<K>.Default;
			ValueEq = System.Collections.Generic.EqualityComparer<V>.Default;
		}
		private static readonly System.Collections.Generic.IEqualityComparer<K> KeyEq;
		private static readonly System.Collections.Generic.IEqualityComparer<V> ValueEq;
	}
}
