using System;
using System.Text;

namespace CallersBane.Server.Store
{
    /// <summary>
    /// Case- and accent-insensitive string comparison. Each character maps to one weight:
    /// characters below U+100 through a fixed table that folds case and the common Latin-1
    /// diacritics, all others through the upper-cased first character of their canonical
    /// decomposition. Trailing spaces are ignored.
    /// </summary>
    public static class Collation
    {
        /// <summary>The weight of each character below U+100.</summary>
        private static readonly char[] Latin1 = BuildLatin1();

        /// <summary>
        /// The table is built once when the class loads; Weight then never normalizes characters
        /// below U+100.
        /// </summary>
        private static char[] BuildLatin1()
        {
            var w = new char[256];
            void Map(int from, int to, char weight) { for (int i = from; i <= to; i++) w[i] = weight; }

            // Upper case first, then fold the accented letters onto their base letter.
            for (int i = 0; i < 256; i++) w[i] = char.ToUpperInvariant((char)i);
            // Both cases of each accented vowel map to the plain capital, so "é", "É" and "e" all
            // weigh 'E'.
            Map(0x00C0, 0x00C5, 'A'); Map(0x00E0, 0x00E5, 'A');
            Map(0x00C7, 0x00C7, 'C'); Map(0x00E7, 0x00E7, 'C');
            Map(0x00C8, 0x00CB, 'E'); Map(0x00E8, 0x00EB, 'E');
            Map(0x00CC, 0x00CF, 'I'); Map(0x00EC, 0x00EF, 'I');
            Map(0x00D1, 0x00D1, 'N'); Map(0x00F1, 0x00F1, 'N');
            Map(0x00D2, 0x00D6, 'O'); Map(0x00F2, 0x00F6, 'O');
            Map(0x00D9, 0x00DC, 'U'); Map(0x00F9, 0x00FC, 'U');
            Map(0x00DD, 0x00DD, 'Y'); Map(0x00FD, 0x00FD, 'Y'); Map(0x00FF, 0x00FF, 'Y');
            // ß weighs a single 'S', so it does not match "SS".
            Map(0x00DF, 0x00DF, 'S');
            // These letters keep their own capital in both cases.
            w[0x00C6] = w[0x00E6] = 'Æ';
            w[0x00D0] = w[0x00F0] = 'Ð';
            w[0x00D8] = w[0x00F8] = 'Ø';
            w[0x00DE] = w[0x00FE] = 'Þ';
            w[0x00D7] = '×'; w[0x00F7] = '÷';
            // The micro sign weighs as Greek capital mu.
            w[0x00B5] = '\u039C';
            return w;
        }

        /// <returns>The weight of one character: its table entry below U+100, otherwise the upper-cased first character of its canonical decomposition.</returns>
        public static char Weight(char c)
        {
            if (c < 0x100) return Latin1[c];
            // A surrogate half cannot be normalized on its own and weighs as itself.
            if (char.IsSurrogate(c)) return c;
            // Only the first decomposed character counts, so a letter with a combining mark weighs
            // as its base letter; this allocates a string for every such character.
            return char.ToUpperInvariant(c.ToString().Normalize(NormalizationForm.FormD)[0]);
        }

        private static int TrimmedLength(string s)
        {
            int n = s.Length;
            while (n > 0 && s[n - 1] == ' ') n--;
            return n;
        }

        /// <returns>-1, 0 or 1.</returns>
        public static int Compare(string a, string b)
        {
            int la = TrimmedLength(a), lb = TrimmedLength(b);
            int n = Math.Min(la, lb);
            for (int i = 0; i < n; i++)
            {
                char wa = Weight(a[i]), wb = Weight(b[i]);
                if (wa != wb) return wa < wb ? -1 : 1;
            }
            // When one string is a prefix of the other after trimming, the shorter sorts first.
            return la == lb ? 0 : (la < lb ? -1 : 1);
        }

        public static bool Equal(string a, string b) => Compare(a, b) == 0;

        /// <summary>
        /// A key that is equal for two strings exactly when <see cref="Compare"/> gives 0.
        /// </summary>
        public static string Key(string s)
        {
            // Trims trailing spaces exactly as Compare does, so "ab " and "AB" give the same key.
            int n = TrimmedLength(s);
            var sb = new StringBuilder(n);
            for (int i = 0; i < n; i++) sb.Append(Weight(s[i]));
            return sb.ToString();
        }

        /// <summary>
        /// LIKE with the MySQL wildcards (% and _), matching character by character on the same
        /// character weight. A backslash makes the next pattern character literal.
        /// </summary>
        public static bool Like(string value, string pattern)
        {
            if (value == null || pattern == null) return false;
            return LikeAt(value, 0, pattern, 0);
        }

        private static bool LikeAt(string v, int vi, string p, int pi)
        {
            while (pi < p.Length)
            {
                char c = p[pi];
                if (c == '%')
                {
                    while (pi < p.Length && p[pi] == '%') pi++;
                    if (pi == p.Length) return true;
                    // Tries every split, including the empty tail at v.Length, so "%" after the
                    // value's end can match nothing.
                    for (int i = vi; i <= v.Length; i++)
                        if (LikeAt(v, i, p, pi)) return true;
                    return false;
                }
                // Any non-% pattern character needs a value character; this also ends a branch
                // once the value is used up.
                if (vi >= v.Length) return false;
                if (c == '_') { vi++; pi++; continue; }
                // A trailing backslash has nothing after it and is matched as a literal backslash.
                if (c == '\\' && pi + 1 < p.Length) { pi++; c = p[pi]; }
                if (Weight(v[vi]) != Weight(c)) return false;
                vi++; pi++;
            }
            // The whole value must be consumed; a pattern that matches only a prefix is false.
            return vi == v.Length;
        }
    }
}
