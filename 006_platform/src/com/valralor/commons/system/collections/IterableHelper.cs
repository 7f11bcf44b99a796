/*
 * Static helpers over IEnumerable<T> that mostly delegate to IteratorHelper on a fresh enumerator.
 * An ICollection<T> is answered by Count, and an IList<T> is returned as-is by ToList. Overloads
 * without a default reject a null iterable, and those taking a default return it. ToList and
 * ToCollection may hand back the caller's own object, so changes to the result can change the
 * input.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace com.valralor.commons.system.collections {
	public sealed class IterableHelper {
		public static bool Contains<T>(IEnumerable<T> iterable, T @object) {
			ObjectHelper.VerifyNotNull("iterable", iterable);
			return IteratorHelper.Contains(iterable.GetEnumerator(), @object);
		}

		public static int IndexOf<T>(IEnumerable<T> iterable, T @object) {
			ObjectHelper.VerifyNotNull("iterable", iterable);
			return IteratorHelper.IndexOf(iterable.GetEnumerator(), @object);
		}

		public static int Size<T>(IEnumerable<T> iterable) {
			ObjectHelper.VerifyNotNull("iterable", iterable);
			// A collection answers in constant time; any other sequence is counted by enumerating
			// it fully.
			if (iterable is ICollection<T>) {
				return ((ICollection<T>)iterable).Count;
			}
			return IteratorHelper.Size(iterable.GetEnumerator());
		}

		public static Object[] ToArray<T>(IEnumerable<T> iterable) {
			// Buffers a non-collection into a list first, so it is enumerated once to both count
			// and copy.
			ICollection<T> collection = ToCollection(iterable);
			Object[] array = new Object[collection.Count];
			int i = 0;
			foreach (T item in collection) {
				array[i++] = item;
			}
			return array;
		}

		public static T[] ToArray<T>(IEnumerable<T> iterable, Type type) {
			ICollection<T> collection = ToCollection(iterable);
			// Example: T=object with typeof(string) yields a string[] typed as object[], and
			// CopyTo fails if any item is not a string.
			T[] array = ArrayHelper.CreateArray<T>(collection.Count, type);
			collection.CopyTo(array, 0);
			return array;
		}
		
		public static bool IsEmpty<T>(IEnumerable<T> iterable) {
			ObjectHelper.VerifyNotNull("iterable", iterable);
			if (iterable is ICollection<T>) {
				return ((ICollection<T>)iterable).Count == 0;
			}
			// A non-collection is probed with a single MoveNext, so at most one element is
			// produced.
			return !((IEnumerator)iterable.GetEnumerator()).MoveNext();
		}

		public static T Get<T>(IEnumerable<T> iterable, int index) {
			ObjectHelper.VerifyNotNull("iterable", iterable);
			// Throws ArgumentOutOfRangeException when index is not below the sequence length,
			// unlike the overload that takes a default.
			return IteratorHelper.Get(iterable.GetEnumerator(), index);
		}

		public static T Get<T>(IEnumerable<T> iterable, int index, T defaultValue) {
			if (iterable == null) {
				return defaultValue;
			}
			return IteratorHelper.Get(iterable.GetEnumerator(), index, defaultValue);
		}

		public static T GetFirst<T>(IEnumerable<T> iterable) {
			ObjectHelper.VerifyNotNull("iterator", iterable);
			return IteratorHelper.GetNext(iterable.GetEnumerator());
		}

		public static T GetFirst<T>(IEnumerable<T> iterable, T defaultValue) {
			if (iterable == null) {
				return defaultValue;
			}
			return IteratorHelper.GetNext(iterable.GetEnumerator(), defaultValue);
		}

		public static T GetLast<T>(IEnumerable<T> iterable) {
			ObjectHelper.VerifyNotNull("iterable", iterable);
			return IteratorHelper.GetLast(iterable.GetEnumerator());
		}

		public static T GetLast<T>(IEnumerable<T> iterable, T defaultValue) {
			if (iterable == null) {
				return defaultValue;
			}
			return IteratorHelper.GetLast(iterable.GetEnumerator(), defaultValue);
		}

		public static List<T> OfType<T> (IEnumerable iterable, Type type) {
			ObjectHelper.VerifyNotNull("iterable", iterable);
			List<T> list = new List<T>();
			foreach (Object obj in iterable) {
				// The filter uses the runtime type argument rather than T, so T must be assignable
				// from it. Null items are skipped because IsInstanceOfType returns false for null.
				if (type.IsInstanceOfType(obj)) {
					list.Add((T)obj);
				}
			}
			return list;
		}

		public static List<T> CreateList<T>(params T[] items) {
			return ArrayHelper.ToList(items);
		}

		public static IList<T> ToList<T>(IEnumerable<T> iterable) {
			ObjectHelper.VerifyNotNull("iterable", iterable);
			IList<T> ret = iterable as IList<T>;
			if (ret == null) {
				IList<T> temp = IteratorHelper.ToList(iterable.GetEnumerator());
				return temp;
			} else {
				return ret;
			}
		}

		public static ICollection<T> ToCollection<T>(IEnumerable<T> iterable) {
			if(!(iterable is ICollection<T>)) {
				return ToList(iterable);
			} else {
				return (ICollection<T>) iterable;
			}
		}
	}
}
