/*
 * Parses JSON text into Dictionary<string, object>, List<object>, string, bool, null, long or
 * double, and writes such graphs back. Parsing is recursive descent over one index shared by ref:
 * ReadValue dispatches on the first non-space character, objects and arrays recurse into it, and
 * SkipWs and Expect advance the index. Writing mirrors this through WriteValue, which tests
 * dictionaries before general sequences.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CallersBane.Gameplay;

/// <summary>
/// Small JSON reader/writer.
/// Integer numbers parse as long, all other numbers as double.
/// </summary>
public static class Json
{
    public static object Parse(string text)
    {
        int i = 0;
        // After the value only whitespace may remain; for "1 x" the index stops at 2 and a
        // FormatException reports position 2.
        var value = ReadValue(text, ref i);
        SkipWs(text, ref i);
        if (i != text.Length) throw new FormatException($"Trailing characters at {i}");
        return value;
    }

    private static object ReadValue(string s, ref int i)
    {
        SkipWs(s, ref i);
        // s[i] is read without a bounds check, so empty or truncated input raises
        // IndexOutOfRangeException instead of FormatException.
        switch (s[i])
        {
            case '{':
            {
                var obj = new Dictionary<string, object>();
                i++;
                SkipWs(s, ref i);
                // An empty object returns at once; otherwise each pass reads a key, a colon and a
                // value.
                if (s[i] == '}') { i++; return obj; }
                while (true)
                {
                    SkipWs(s, ref i);
                    var key = ReadString(s, ref i);
                    SkipWs(s, ref i);
                    Expect(s, ref i, ':');
                    // A duplicate key overwrites the earlier one, so the last value wins.
                    obj[key] = ReadValue(s, ref i);
                    SkipWs(s, ref i);
                    // Anything other than a comma ends the loop and must be the closing brace, so
                    // {"a":1,} fails in ReadString when it meets the brace.
                    if (s[i] == ',') { i++; continue; }
                    break;
                }
                Expect(s, ref i, '}');
                return obj;
            }
            case '[':
            {
                var list = new List<object>();
                i++;
                SkipWs(s, ref i);
                if (s[i] == ']') { i++; return list; }
                while (true)
                {
                    list.Add(ReadValue(s, ref i));
                    SkipWs(s, ref i);
                    if (s[i] == ',') { i++; continue; }
                    break;
                }
                Expect(s, ref i, ']');
                return list;
            }
            case '"':
                return ReadString(s, ref i);
            // Literals are recognized by their first letter and skipped by fixed length; the
            // remaining letters are not compared.
            case 't': i += 4; return true;
            case 'f': i += 5; return false;
            case 'n': i += 4; return null;
            default:
            {
                // Scans a run of sign, digit, dot and exponent characters. A token with no '.',
                // 'e' or 'E' becomes a long, so -12 is a long while 1e3 is the double 1000.
                int start = i;
                while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
                var token = s.Substring(start, i - start);
                if (token.IndexOfAny(new[] { '.', 'e', 'E' }) < 0)
                    return long.Parse(token, CultureInfo.InvariantCulture);
                return double.Parse(token, CultureInfo.InvariantCulture);
            }
        }
    }

    private static string ReadString(string s, ref int i)
    {
        Expect(s, ref i, '"');
        var sb = new StringBuilder();
        while (s[i] != '"')
        {
            char c = s[i++];
            if (c != '\\') { sb.Append(c); continue; }
            char e = s[i++];
            switch (e)
            {
                case 'n': sb.Append('\n'); break;
                case 't': sb.Append('\t'); break;
                case 'r': sb.Append('\r'); break;
                case 'b': sb.Append('\b'); break;
                case 'f': sb.Append('\f'); break;
                case 'u': sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber)); i += 4; break;
                // Other escapes, such as \" \\ and \/, append the escaped character itself.
                default: sb.Append(e); break;
            }
        }
        // Steps past the closing quote.
        i++;
        return sb.ToString();
    }

    private static void SkipWs(string s, ref int i)
    {
        while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
    }

    private static void Expect(string s, ref int i, char c)
    {
        // Throws with the expected character and the position, and advances one character only on
        // a match.
        if (s[i] != c) throw new FormatException($"Expected '{c}' at {i}");
        i++;
    }

    public static string Write(object v)
    {
        var sb = new StringBuilder();
        WriteValue(sb, v);
        return sb.ToString();
    }

    private static void WriteString(StringBuilder sb, string str)
    {
        sb.Append('"');
        foreach (var c in str)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                default:
                    if (c < 0x20 || c == 0x2028 || c == 0x2029)
                        sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                    else sb.Append(c);
                    break;
            }
        }
        sb.Append('"');
    }

    private static void WriteValue(StringBuilder sb, object v)
    {
        switch (v)
        {
            case null: sb.Append("null"); break;
            case string str: WriteString(sb, str); break;
            case bool b: sb.Append(b ? "true" : "false"); break;
            // Dictionaries must be tested before IEnumerable, because a dictionary is also a
            // sequence of pairs and would be written as an array; strings are tested first for the
            // same reason.
            case IDictionary<string, object> obj:
                sb.Append('{');
                var first = true;
                foreach (var kv in obj)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    // Keys go through WriteValue, so a string key is written as an escaped string.
                    WriteValue(sb, kv.Key);
                    sb.Append(':');
                    WriteValue(sb, kv.Value);
                }
                sb.Append('}');
                break;
            case System.Collections.IEnumerable seq:
                sb.Append('[');
                var first2 = true;
                foreach (var item in seq)
                {
                    if (!first2) sb.Append(',');
                    first2 = false;
                    WriteValue(sb, item);
                }
                sb.Append(']');
                break;
            // R formatting round-trips the value, but a whole double such as 2.0 prints as 2,
            // which Parse then reads back as a long.
            case double d: sb.Append(d.ToString("R", CultureInfo.InvariantCulture)); break;
            case float f: sb.Append(f.ToString("R", CultureInfo.InvariantCulture)); break;
            // Longs, ints and any other values use invariant Convert.ToString, so numbers get no
            // culture separators.
            default: sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); break;
        }
    }
}
