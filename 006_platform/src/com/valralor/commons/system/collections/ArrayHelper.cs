/*
 * Static array helpers. Lookups treat a null element as equal to a null search value, and bounded
 * getters return a default instead of throwing. Concat and Clone build new arrays. Lookups and
 * IsEmpty reject a null array, while the getters treat a null array as empty.
 */
using System;
using System.Collections.Generic;

namespace com.valralor.commons.system.collections {
	public sealed class ArrayHelper {
		/// <summary>
		/// The runtime type must produce arrays castable to T[], else the cast throws. For example,
		/// T=object with typeof(string) works through array covariance.
		/// </summary>
		public static T[] CreateArray<T>(int length, Type type) {
			return (T[]) Array.CreateInstance(type, length);
		}

		/// <summary>
		/// Returns the params array itself, not a copy.
		/// </summary>
		public static T[] CreateArray<T>(params T[] items) {
			return items;
		}

		public static bool Contains<T>(T[] array, T @object) {
			ObjectHelper.VerifyNotNull("array", array);
			return !(IndexOf(array, @object) == -1);
		}

		public static int IndexOf<T>(T[] array, T @object) {
			ObjectHelper.VerifyNotNull("array", array);
			int i = 0;
			foreach(T item in array) {
				if(@object == null && item == null) {
					return i;
				}
				if(@object != null && @object.Equals(item)) {
					return i;
				}
				i++;
			}
			return -1;
		}

		public static bool IsEmpty<T>(params T[] array) {
			ObjectHelper.VerifyNotNull("array", array);
			return array.Length == 0;
		}

		public static T Get<T>(T[] array, int index) {
			return Get(array, index, default(T));
		}

		public static T Get<T>(T[] array, int index, T defaultValue) {
			IntegerHelper.VerifyNonNegative("index", index);
			// Example: index 5 on a 3-element or null array returns defaultValue, while a negative
			// index is rejected before the bounds check.
			if (array != null && array.Length > index) {
				return array[index];
			}
			return defaultValue;
		}

		public static T GetFirst<T>(params T[] array) {
			return GetFirst(array, default(T));
		}

		public static T GetFirst<T>(T[] array, T defaultValue) {
			if (array != null && array.Length > 0) {
				return array[0];
			}
			return defaultValue;
		}

		public static T GetLast<T>(params T[] array) {
			return GetLast(array, default(T));
		}

		public static T GetLast<T>(T[] array, T defaultValue) {
			if (array != null && array.Length > 0) {
				return array[array.Length - 1];
			}
			return defaultValue;
		}

		public static List<T> ToList<T>(params T[] items) {
			return new List<T>(items);
		}

		public static T[] Concat<T>(T[] array1, params T[] array2) {
			// A null side yields a shallow copy of the other, and both null returns null. For
			// example, Concat(new[]{1,2}, 3) gives 1, 2, 3.
			if (array1 == null) {
				return Clone(array2);
			}
			if (array2 == null) {
				return Clone(array1);
			}
			T[] ret = new T[array1.Length + array2.Length];
			Array.Copy(array1, ret, array1.Length);
			Array.Copy(array2, 0, ret, array1.Length, array2.Length);
			return ret;
		}

		public static T[] Clone<T>(params T[] array) {
			if (array == null) {
				return null;
			}
			return array.Clone() as T[];
		}
	}
}
