/*
 * Static helpers that consume an IEnumerator<T> through MoveNext, so every call advances the
 * caller's enumerator without rewinding it. Positions count from wherever the enumerator currently
 * stands. Get and the default-taking Get skip ahead with Advance, and ToList and ToArray collect
 * through AddTo.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace com.valralor.commons.system.collections {
	public sealed class IteratorHelper {
		public static bool Contains<T>(IEnumerator<T> iterator, T @object) {
			return !(IndexOf(iterator, @object) == -1);
		}

		public static int Size<T>(IEnumerator<T> iterator) {
			ObjectHelper.VerifyNotNull("iterator", iterator);
			int count = 0;
			while(iterator.MoveNext()) {
				count++;
			}
			return count;
		}

		/// <summary>
		/// Example: searching b in a, b, c returns 1 and leaves the enumerator on b, while a miss
		/// returns -1 and exhausts it.
		/// </summary>
		public static int IndexOf<T>(IEnumerator<T> iterator, T @object) {
			ObjectHelper.VerifyNotNull("iterator", iterator);
			int i = 0;
			while(iterator.MoveNext()) {
				T t = iterator.Current;
				if(@object == null && t == null) {
					return i;
				}
				if(@object != null && @object.Equals(t)) {
					return i;
				}
				i++;
			}
			return -1;
		}

		public static T Get<T>(IEnumerator<T> iterator, int index)
		{
			// Example: index 5 on a 3-element sequence stops Advance at 3, the next MoveNext
			// fails, and the message reports size 3. Index 2 returns the third element.
			int size = Advance(iterator, index);
			if (!iterator.MoveNext()) {
				throw new ArgumentOutOfRangeException(null,
					string.Format("index [{0}] must be less than the size [{1}}} of the iterator.", index, size));
			}
			return iterator.Current;
		}

		public static T Get<T>(IEnumerator<T> iterator, int index, T defaultValue) {
			if(iterator == null) {
				return defaultValue;
			}
			Advance(iterator, index);
			return GetNext(iterator, defaultValue);
		}

		public static T GetNext<T>(IEnumerator<T> iterator) {
			return GetNext(iterator, default(T));
		}

		public static T GetNext<T>(IEnumerator<T> iterator, T defaultValue) {
			if(iterator == null) {
				return defaultValue;
			}
			if(!iterator.MoveNext()) {
				return defaultValue;
			}
			return iterator.Current;
		}

		public static T GetLast<T>(IEnumerator<T> iterator) {
			return GetLast(iterator, default(T));
		}

		public static T GetLast<T>(IEnumerator<T> iterator, T defaultValue) {
			if(iterator == null) {
				return defaultValue;
			}
			// The flag tells an empty sequence apart from one whose last element equals
			// default(T), such as a trailing null.
			bool valueSet = false;
			T result = default(T);
			while(iterator.MoveNext()) {
				result = iterator.Current;
				valueSet = true;
			}
			if(!valueSet) {
				return defaultValue;
			}
			return result;
		}

		public static int Advance<T>(IEnumerator<T> iterator, int index) {
			ObjectHelper.VerifyNotNull("iterator", iterator);
			IntegerHelper.VerifyNonNegative("index", index);
			int i = 0;
			// Returns how many elements were skipped, which is less than index when the sequence
			// ends first.
			for(; i < index && iterator.MoveNext(); i++) {
			}
			return i;
		}

		public static bool AddTo<T>(IEnumerator<T> iterator, ICollection<T> destination) {
			ObjectHelper.VerifyNotNull("iterator", iterator);
			ObjectHelper.VerifyNotNull("collection", destination);
			bool changed = false;
			while(iterator.MoveNext()) {
				changed |= Add(destination, iterator.Current);
			}
			return changed;
		}

		private static bool Add<T>(ICollection<T> destination, T item) {
			// Sets report whether the item was new, so duplicates leave changed false, while other
			// collections always count as changed.
			if(destination is java.util.JavaHashSet<T>) {
				return ((java.util.JavaHashSet<T>) destination).Add(item);
			}
			if(destination is java.util.JavaLinkedHashSet<T>) {
				return ((java.util.JavaLinkedHashSet<T>) destination).Add(item);
			}
			if(destination is ISet<T>) {
				return ((ISet<T>) destination).Add(item);
			}
			destination.Add(item);
			return true;
		}

		public static T[] ToArray<T>(IEnumerator<T> iterator, Type type) {
			ObjectHelper.VerifyNotNull("iterator", iterator);
			return IterableHelper.ToArray(ToList(iterator), type);
		}

		public static List<T> ToList<T>(IEnumerator<T> iterator) {
			List<T> ret = new List<T>();
			AddTo(iterator, ret);
			return ret;
		}
	}
}
