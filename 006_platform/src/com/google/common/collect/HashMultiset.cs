using System;
using System.Collections.Generic;
using java.util;

namespace com.google.common.collect {
	public sealed class HashMultiset<E> : IEnumerable<E> {
		/// <summary>
		/// Each count lives in a one-element array so it can be changed in place without storing
		/// the key again.
		/// </summary>
		private readonly JavaHashMap<E, int[]> backingMap;

		/// <summary>
		/// Held as a long so the running total can pass int.MaxValue; Size() clamps it.
		/// </summary>
		private long size;

		private HashMultiset(JavaHashMap<E, int[]> backingMap) {
			this.backingMap = backingMap;
		}

		/// <summary>
		/// Creates a new, empty {@code HashMultiset} using default configuration.
		/// </summary>
		public static HashMultiset<E> Create() {
			return new HashMultiset<E>(new JavaHashMap<E, int[]>());
		}

		/// <summary>
		/// Creates a new, empty {@code HashMultiset} with the specified expected number of distinct
		/// elements.
		/// </summary>
		/// <param name="distinctElements"> the expected number of distinct elements </param>
		public static HashMultiset<E> Create(int distinctElements) {
			return new HashMultiset<E>(new JavaHashMap<E, int[]>(JavaHash.GuavaCapacity(distinctElements)));
		}

		/// <summary>
		/// Creates a new {@code HashMultiset} containing the specified elements.
		/// </summary>
		/// <param name="elements"> the elements that the multiset should contain </param>
		public static HashMultiset<E> Create(IEnumerable<E> elements) {
			var multiset = HashMultiset<E>.Create(11);
			foreach (E element in elements) {
				multiset.Add(element);
			}
			return multiset;
		}

		public bool Add(E element) {
			this.Add(element, 1);
			return true;
		}

		/// <summary>
		/// Returns the count before adding. occurrences is applied as given, with no range check.
		/// E.g. adding 3 to an element held twice returns 2 and leaves 5.
		/// </summary>
		public int Add(E element, int occurrences) {
			var frequency = backingMap.Get(element);
			int oldCount;
			if (frequency == null) {
				oldCount = 0;
				backingMap.Put(element, new int[] { occurrences });
			} else {
				oldCount = frequency[0];
				frequency[0] += occurrences;
			}

			size += occurrences;
			return oldCount;
		}

		public int Count(E element) {
			var frequency = backingMap.Get(element);
			return (frequency == null) ? 0 : frequency[0];
		}

		public bool Contains(E element) {
			return backingMap.ContainsKey(element);
		}

		public int Size() {
			// Clamped: e.g. a total of 3,000,000,000 reports 2147483647.
			return (int)System.Math.Min(size, int.MaxValue);
		}

		public System.Collections.Generic.ICollection<E> ElementSet() {
			return new List<E>(backingMap.KeySet());
		}

		public System.Collections.Generic.List<Multiset.Entry<E>> EntrySet() {
			var result = new List<Multiset.Entry<E>>();
			foreach (System.Collections.Generic.KeyValuePair<E, int[]> entry in backingMap) {
				result.Add(new Multiset.Entry<E>(entry.Key, entry.Value[0]));
			}

			return result;
		}

		/// <summary>
		/// Yields each element as many times as its count, with equal elements grouped together.
		/// </summary>
		public System.Collections.Generic.IEnumerator<E> GetEnumerator() {
			foreach (System.Collections.Generic.KeyValuePair<E, int[]> entry in backingMap) {
				for (int i = entry.Value[0]; i > 0; i--) {
					yield return entry.Key;
				}
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
		{
			return GetEnumerator ();
		}
	}
}
