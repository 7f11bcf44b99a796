using System;
using CallersBane.Gameplay;

namespace java.util
{
    /// <summary>
    /// Java-semantics object hashing. JavaHashMap / JavaHashSet use this so that hash values follow Java's rules.
    /// Java wrappers (String/Integer/.../IJavaHashCode) go through their Java-faithful hashCode;
    /// unknown reference types route to JavaIdentityHash.HashCode and never read GetHashCode.
    /// </summary>
    public static class JavaHash
    {
        public static Func<object, int> IdentityHashFunction
        {
            get => JavaIdentityHash.Function;
            set => JavaIdentityHash.Function = value;
        }

        public static int PinnedIdentityHash(object o) => JavaIdentityHash.Pinned(o);
        public static void UsePinnedIdentityHashes() => JavaIdentityHash.UsePinned();
        public static void UseJvmDefaultIdentityHashes() => JavaIdentityHash.UseJvmDefault();

        public static int IdentityHashCode(object o) => JavaIdentityHash.HashCode(o);

        /// <summary>Java's hashCode() for known primitive/wrapper types; identity hash otherwise.</summary>
        public static int HashCode(object o)
        {
            switch (o)
            {
                case null: return 0;
                case string s: return java.lang.JString.HashCode(s);
                case int i: return i;
                case short sh: return sh;
                case sbyte b: return b;
                // Java bytes are signed, so a byte of 200 hashes to -56.
                case byte b: return (sbyte)b;
                case char c: return c;
                // Only the low 32 bits survive the cast, so the arithmetic shift gives the same
                // result as Java's unsigned one; 1L << 32 hashes to 1.
                case long l: return (int)(l ^ (l >> 32));
                case bool b: return b ? 1231 : 1237;
                case float f:
                    // Every NaN collapses to one canonical pattern so all NaNs hash alike.
                    if (float.IsNaN(f)) return 0x7fc00000;
                    return BitConverter.ToInt32(BitConverter.GetBytes(f), 0);
                case double d:
                    {
                        // NaN is made canonical here too; the unsigned shift folds the high word
                        // into the low one.
                        long bits = double.IsNaN(d) ? 0x7ff8000000000000L : BitConverter.DoubleToInt64Bits(d);
                        return (int)(bits ^ (long)((ulong)bits >> 32));
                    }
                case IJavaHashCode custom: return custom.JavaHashCode();
                default: return IdentityHashCode(o);
            }
        }

        /// <summary>Guava's Maps.capacity(expectedSize): n + 1 for n &lt; 3, n + n / 3 below 2^30,
        /// otherwise int.MaxValue.</summary>
        public static int GuavaCapacity(int expectedSize)
        {
            // Examples: 2 gives 3, 12 gives 16.
            if (expectedSize < 3) return expectedSize + 1;
            if (expectedSize < 1 << 30) return expectedSize + expectedSize / 3;
            return int.MaxValue;
        }
    }
}
