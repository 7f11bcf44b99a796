// Small replacement of Apache Commons Lang's org.apache.commons.lang3.StringUtils: the six
// methods the server calls (deck summaries, chat word trimming, chat commands, tower names).
using System;
using System.Collections;
using System.Text;

namespace org.apache.commons.lang3
{
    public static class StringUtils
    {
        /// <summary>The first character upper-cased; null and "" come back as they are.</summary>
        public static string Capitalize(string str)
        {
            if (string.IsNullOrEmpty(str)) return str;
            return char.ToUpperInvariant(str[0]) + str.Substring(1);
        }

        /// <summary>The elements' text joined by the separator; a null element adds nothing.</summary>
        public static string Join(IEnumerable elements, string separator)
        {
            if (elements == null) return null;
            var sb = new StringBuilder();
            bool first = true;
            foreach (object e in elements)
            {
                if (!first) sb.Append(separator);
                first = false;
                if (e != null) sb.Append(java.lang.JString.ValueOf(e));
            }
            return sb.ToString();
        }

        /// <summary>The number of one-character insertions, deletions and substitutions from s to t.</summary>
        public static int GetLevenshteinDistance(string s, string t)
        {
            if (s == null || t == null) throw new ArgumentException("Strings must not be null");
            var previous = new int[t.Length + 1];
            var current = new int[t.Length + 1];
            for (int j = 0; j <= t.Length; j++) previous[j] = j;
            for (int i = 1; i <= s.Length; i++)
            {
                current[0] = i;
                for (int j = 1; j <= t.Length; j++)
                {
                    int cost = s[i - 1] == t[j - 1] ? 0 : 1;
                    current[j] = Math.Min(Math.Min(current[j - 1] + 1, previous[j] + 1), previous[j - 1] + cost);
                }
                var swap = previous; previous = current; current = swap;
            }
            return previous[t.Length];
        }

        /// <summary>str without the prefix remove, when it starts with it.</summary>
        public static string RemoveStart(string str, string remove)
        {
            if (string.IsNullOrEmpty(str) || string.IsNullOrEmpty(remove)) return str;
            return str.StartsWith(remove, StringComparison.Ordinal) ? str.Substring(remove.Length) : str;
        }

        /// <summary>str without the suffix remove, when it ends with it.</summary>
        public static string RemoveEnd(string str, string remove)
        {
            if (string.IsNullOrEmpty(str) || string.IsNullOrEmpty(remove)) return str;
            return str.EndsWith(remove, StringComparison.Ordinal) ? str.Substring(0, str.Length - remove.Length) : str;
        }

        /// <summary>Every occurrence of searchString replaced; null or empty arguments leave text as it is.</summary>
        public static string Replace(string text, string searchString, string replacement)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(searchString) || replacement == null) return text;
            return text.Replace(searchString, replacement, StringComparison.Ordinal);
        }
    }
}
