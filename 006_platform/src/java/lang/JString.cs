/*
 * Maps Java String behaviour onto .NET strings through static helpers that hold no state between
 * calls. ValueOf(object) dispatches on the runtime type and calls itself for map keys, map values,
 * collection elements and key/value pairs. It hands float and double formatting to JavaNumbers and
 * enum text to JavaEnums. Split, Trim, the comparisons and HashCode work one UTF-16 code unit at a
 * time, and case folding uses the invariant culture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace java.lang {

/// <summary>
/// Java <c>String</c>-class and <c>Object.toString()</c> semantics over .NET.
/// </summary>
public static class JString {

    public static int HashCode(string s) {
        int h = 0;
        // Overflow wraps silently in C#'s default unchecked context. Example: "ab" gives 31*97 +
        // 98 = 3105.
        for (int i = 0; i < s.Length; i++)
            h = 31 * h + s[i];
        return h;
    }

    /// <summary>
    /// The implicit <c>Object.toString()</c>/string concatenation for a runtime value, mapped
    /// to Java semantics: strings verbatim, <c>true</c>/<c>false</c> for booleans, Java float/double
    /// formatting, enums via <see cref="JavaEnums.ToString"/>, formattable values with the invariant culture,
    /// arrays as <c>[Lname;@hash</c>, maps as <c>{k=v, ..}</c> and collections as <c>[..]</c>.
    /// Anything else falls back to the .NET <c>ToString()</c>.
    /// </summary>
    public static string ValueOf(object? o) {
        switch (o) {
            case null: return "null";
            case string s: return s;
            case bool b: return b ? "true" : "false";
            case float f: return JavaNumbers.FloatToString(f);
            case double d: return JavaNumbers.DoubleToString(d);
            case char c: return c.ToString();
            // This case sits above the Enum and IFormattable cases, so a type that implements
            // IJavaToString gets its own Java text.
            case IJavaToString jts: return jts.JavaToString();
            // Enums and the integer types also implement IFormattable, so this case must stay
            // above the IFormattable case.
            case Enum e: return JavaEnums.ToString(e);
            case IFormattable f2: return f2.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
            // An int[] prints as "[I@" followed by the lowercase hex identity hash. A string[]
            // prints as "[LSystem.String;@" followed by the hash.
            case Array a: return "[" + JavaArrayCode(a.GetType().GetElementType()!) + "@" + JavaNumbers.ToHexString(RuntimeHelpers.GetHashCode(a));
            // Non-generic dictionaries are also IEnumerable, so this case has to come before the
            // collection case.
            case IDictionary map:
                var mb = new StringBuilder("{");
                var first = true;
                foreach (DictionaryEntry en in map) {
                    if (!first)
                        mb.Append(", ");
                    first = false;
                    mb.Append(ValueOf(en.Key)).Append('=').Append(ValueOf(en.Value));
                }
                return mb.Append('}').ToString();
            // A plain IEnumerable with no collection interface, such as a lazy sequence, skips
            // this case and falls to the .NET ToString.
            case IEnumerable seq when IsCollection(o):
                var cb = new StringBuilder("[");
                var firstElement = true;
                foreach (var el in seq) {
                    if (!firstElement)
                        cb.Append(", ");
                    firstElement = false;
                    // A generic map that isn't an IDictionary yields KeyValuePair items. Their
                    // type arguments are unknown here, so Key and Value are read by reflection.
                    if (el != null && el.GetType() is { IsGenericType: true } et && et.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
                        cb.Append(ValueOf(et.GetProperty("Key")!.GetValue(el, null))).Append('=').Append(ValueOf(et.GetProperty("Value")!.GetValue(el, null)));
                    else
                        cb.Append(ValueOf(el));
                }
                // The builder still starts with "[" and has no closing "]". Substring(1) drops
                // that bracket so braces can wrap the entries, e.g. "[a=1" becomes "{a=1}".
                if (IsMap(o))
                    return "{" + cb.ToString().Substring(1) + "}";
                return cb.Append(']').ToString();
            default: return o.ToString()!;
        }
    }

    /// <summary>
    /// Counts as a collection if it implements non-generic ICollection, generic
    /// ICollection&lt;&gt;, or IReadOnlyCollection&lt;&gt;.
    /// </summary>
    private static bool IsCollection(object o) {
        if (o is ICollection)
            return true;
        foreach (var i in o.GetType().GetInterfaces())
            if (i.IsGenericType && (i.GetGenericTypeDefinition() == typeof(ICollection<>) || i.GetGenericTypeDefinition() == typeof(IReadOnlyCollection<>)))
                return true;
        return false;
    }

    private static bool IsMap(object o) {
        foreach (var i in o.GetType().GetInterfaces())
            if (i.IsGenericType && (i.GetGenericTypeDefinition() == typeof(IDictionary<,>) || i.GetGenericTypeDefinition() == typeof(IReadOnlyDictionary<,>)))
                return true;
        return false;
    }

    private static string JavaArrayCode(Type element) {
        if (element == typeof(int)) return "I";
        if (element == typeof(long)) return "J";
        if (element == typeof(short)) return "S";
        // Both signed and unsigned bytes map to Java's single byte code "B".
        if (element == typeof(byte) || element == typeof(sbyte)) return "B";
        if (element == typeof(bool)) return "Z";
        if (element == typeof(char)) return "C";
        if (element == typeof(float)) return "F";
        if (element == typeof(double)) return "D";
        // Every other element type, including nested arrays, uses the "L" + full name + ";" form.
        return "L" + element.FullName + ";";
    }

    /// <summary>Java String.valueOf(double)</summary>
    public static string ValueOf(double d) => JavaNumbers.DoubleToString(d);

    /// <summary>Java String.valueOf(float)</summary>
    public static string ValueOf(float f) => JavaNumbers.FloatToString(f);

    /// <summary>Java String.valueOf(boolean)</summary>
    public static string ValueOf(bool b) => b ? "true" : "false";

    /// <summary>Java String.split(regex)</summary>
    public static string[] Split(string s, string regex) => Split(s, regex, 0);

    /// <summary>Java String.split(regex, limit): a limit of 0 drops trailing empty strings, a positive limit caps the piece count</summary>
    public static string[] Split(string s, string regex, int limit) {
        var pieces = new List<string>();
        int start = 0;
        // A negative limit means no cap and keeps trailing empty pieces. Zero also means no cap,
        // but trailing empty pieces are trimmed below.
        bool limited = limit > 0;
        // The pattern uses .NET regex syntax and is compiled again on each call.
        Match m = new Regex(regex, RegexOptions.CultureInvariant).Match(s);
        while (m.Success) {
            // Stopping at limit-1 pieces lets the unsplit remainder become the last piece.
            // Example: "a,b,c" split on "," with limit 2 gives ["a", "b,c"].
            if (limited && pieces.Count >= limit - 1)
                break;
            if (start == 0 && m.Index == 0 && m.Length == 0) {//ignore the first empty match (it would insert an "" piece at the start)
                m = m.NextMatch();
                continue;
            }
            pieces.Add(s.Substring(start, m.Index - start));
            start = m.Index + m.Length;
            m = m.NextMatch();
        }
        // start stays 0 only when no piece was added, so the whole input comes back as one
        // element. Limit 1 also lands here.
        if (start == 0)
            return new[] { s };
        pieces.Add(s.Substring(start));
        int count = pieces.Count;
        if (limit == 0) {
            // Example: "a,b,," gives ["a","b","",""], which is trimmed to ["a","b"]. "," gives
            // ["",""], which is trimmed to an empty array.
            while (count > 0 && pieces[count - 1].Length == 0)
                count--;
        }
        return pieces.GetRange(0, count).ToArray();
    }

    /// <summary>Java String.equalsIgnoreCase</summary>
    public static bool EqualsIgnoreCase(this string a, string b) {
        // Returns false when either argument is null, including when both are null.
        if (a == null || b == null) return false;
        if (a.Length != b.Length) return false;
        for (int i = 0; i < a.Length; i++) {
            char ca = a[i], cb = b[i];
            if (ca == cb) continue;
            char ua = char.ToUpperInvariant(ca), ub = char.ToUpperInvariant(cb);
            if (ua == ub) continue;
            // Lowercasing the uppercased forms catches pairs whose uppercase forms differ but
            // whose lowercase forms match.
            if (char.ToLowerInvariant(ua) == char.ToLowerInvariant(ub)) continue;
            return false;
        }
        return true;
    }

    /// <summary>Java String.compareTo</summary>
    public static int CompareTo(string a, string b) {
        int len = Math.Min(a.Length, b.Length);
        for (int i = 0; i < len; i++)
            if (a[i] != b[i])
                return a[i] - b[i];
        // A prefix sorts first: "ab" against "abc" returns -1.
        return a.Length - b.Length;
    }

    /// <summary>Java String.compareToIgnoreCase</summary>
    public static int CompareToIgnoreCase(string a, string b) {
        int la = a.Length, lb = b.Length;
        int len = Math.Min(la, lb);
        for (int i = 0; i < len; i++) {
            char ca = a[i], cb = b[i];
            if (ca == cb)
                continue;
            ca = char.ToUpperInvariant(ca);
            cb = char.ToUpperInvariant(cb);
            if (ca != cb) {
                ca = char.ToLowerInvariant(ca);
                cb = char.ToLowerInvariant(cb);
                // The result is the difference of the lowercased characters. Example: "a" against
                // "B" returns 97 - 98 = -1.
                if (ca != cb)
                    return ca - cb;
            }
        }
        return la - lb;
    }

    /// <summary>Java String.toLowerCase</summary>
    public static string ToLowerCase(this string s) => s.ToLowerInvariant();

    /// <summary>Java String.toUpperCase</summary>
    public static string ToUpperCase(string s) => s.ToUpperInvariant();

    /// <summary>Java String.trim</summary>
    public static string Trim(string s) {
        int lo = 0, hi = s.Length;
        // Strips every character at or below U+0020, which covers space and control characters but
        // not other Unicode whitespace such as U+00A0.
        while (lo < hi && s[lo] <= ' ')
            lo++;
        while (lo < hi && s[hi - 1] <= ' ')
            hi--;
        // Returns the same instance when nothing was trimmed.
        if (lo <= 0 && hi >= s.Length)
            return s;
        return s.Substring(lo, hi - lo);
    }

    /// <summary>Java String.isEmpty</summary>
    public static bool IsEmpty(this string s) => s.Length == 0;

    /// <summary>Java String.getBytes with UTF-8</summary>
    public static byte[] Utf8(string s) => new UTF8Encoding(false).GetBytes(s);
}

}
