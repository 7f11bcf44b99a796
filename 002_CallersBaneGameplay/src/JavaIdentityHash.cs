/*
 * Supplies a swappable, process-wide hash function: it returns 1 by default, or the runtime's
 * per-object hash after UseJvmDefault, and null always hashes to 0.
 */
using System;
using System.Runtime.CompilerServices;

namespace CallersBane.Gameplay {

	public static class JavaIdentityHash {
		public static Func<object, int> Function = Pinned;
		public static int Pinned(object o) {
			return 1;
		}
		public static void UsePinned() {
			Function = Pinned;
		}
		public static void UseJvmDefault() {
			Function = RuntimeHelpers.GetHashCode;
		}
		public static int HashCode(object o) {
			if (o == null) {
				return 0;
			}
			return Function(o);
		}
	}
}
