/*
 * Orders arbitrary keys: values of the same built-in type compare by value, and anything else
 * falls to TieBreakOrder, which compares type names and then the JavaIdentityHash value.
 */
using System;

namespace CallersBane.Gameplay {
	internal static class JavaHashBins {

		/// <summary>
		/// Returns the runtime type only for the listed built-in types; any other value gets null,
		/// meaning it has no natural ordering here.
		/// </summary>
		internal static Type ComparableClassFor(object x) {
			if (x is string || x is long || x is int || x is short || x is sbyte || x is byte ||
				x is char || x is bool || x is double || x is float) {
				return x.GetType();
			}
			return null;
		}

		internal static int CompareComparables(Type kc, object k, object x) {
			// Keys of a different type than kc, or a null x, are left unordered with 0.
			if (x == null || x.GetType() != kc) {
				return 0;
			}
			if (k is string) {
				return string.CompareOrdinal((string)k, (string)x);
			} else if (k is long) {
				return ((long)k).CompareTo((long)x);
			} else if (k is int) {
				return ((int)k).CompareTo((int)x);
			} else if (k is short) {
				return (short)k - (short)x;
			} else if (k is sbyte) {
				return (sbyte)k - (sbyte)x;
			} else if (k is byte) {
				// Bytes compare as signed: (byte)200 becomes -56, so comparing it with (byte)1
				// yields -57.
				return (sbyte)(byte)k - (sbyte)(byte)x;
			} else if (k is char) {
				return (char)k - (char)x;
			} else if (k is bool) {
				bool b = (bool)k;
				return b == (bool)x ? 0 : (b ? 1 : -1);
			} else if (k is double) {
				return FloatingCompare((double)k, (double)x);
			} else if (k is float) {
				return FloatingCompare((float)k, (float)x);
			} else {
				return 0;
			}
		}

		private static int FloatingCompare(double d1, double d2) {
			if (d1 < d2) {
				return -1;
			}
			if (d1 > d2) {
				return 1;
			}
			// Values that are neither less nor greater are still ordered by raw bits, so -0.0
			// sorts below 0.0, and every NaN maps to one fixed pattern so all NaNs compare equal.
			long b1 = double.IsNaN(d1) ? Convert.ToInt64("7ff8000000000000", 16) : BitConverter.DoubleToInt64Bits(d1);
			long b2 = double.IsNaN(d2) ? Convert.ToInt64("7ff8000000000000", 16) : BitConverter.DoubleToInt64Bits(d2);
			if (b1 < b2) {
				return -1;
			} else if (b1 > b2) {
				return 1;
			} else {
				return 0;
			}
		}

		private static int FloatingCompare(float f1, float f2) {
			if (f1 < f2) {
				return -1;
			}
			if (f1 > f2) {
				return 1;
			}
			// Same bit-level tie rule as the double overload, applied to the 32-bit pattern.
			int b1 = float.IsNaN(f1) ? int.Parse("7fc00000", System.Globalization.NumberStyles.HexNumber) : BitConverter.ToInt32(BitConverter.GetBytes(f1), 0);
			int b2 = float.IsNaN(f2) ? int.Parse("7fc00000", System.Globalization.NumberStyles.HexNumber) : BitConverter.ToInt32(BitConverter.GetBytes(f2), 0);
			if (b1 < b2) {
				return -1;
			} else if (b1 > b2) {
				return 1;
			} else {
				return 0;
			}
		}

		internal static int TieBreakOrder(object a, object b) {
			int c = 0;
			// The result is never 0: with the default pinned hash both objects hash to 1, so equal
			// names give -1 through the <= test.
			if (a == null || b == null ||
				(c = string.CompareOrdinal(JavaClassName(a), JavaClassName(b))) == 0) {
				c = JavaIdentityHash.HashCode(a) <= JavaIdentityHash.HashCode(b) ? -1 : 1;
			}
			return c;
		}

		private static string JavaClassName(object o) {
			if (o is string) {
				return "java.lang.String";
			}
			if (o is long) {
				return "java.lang.Long";
			}
			if (o is int) {
				return "java.lang.Integer";
			}
			if (o is short) {
				return "java.lang.Short";
			}
			if (o is sbyte || o is byte) {
				return "java.lang.Byte";
			}
			if (o is char) {
				return "java.lang.Character";
			}
			if (o is bool) {
				return "java.lang.Boolean";
			}
			if (o is double) {
				return "java.lang.Double";
			}
			if (o is float) {
				return "java.lang.Float";
			}
			// Other types use their .NET full name, with the '+' of nested types replaced by '$'.
			return (o.GetType().FullName ?? o.GetType().Name).Replace('+', '$');
		}
	}
}
