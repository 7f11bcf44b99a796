/*
 * Parses JSON text into plain objects: Dictionary<string, object> for objects, List<object> for
 * arrays, string, double, bool or null. A single cursor, passed by reference, walks the string;
 * each reader starts at its token and leaves the cursor just past it. Value chooses the reader
 * from the first non-space character. Any mismatch throws FormatException with the position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CallersBane.Client.Expansion {
    // Just enough JSON: objects, arrays, text, numbers and the three literals.
    // Malformed input fails loudly rather than guessing a shape.
    public static class MiniJson {
        public static object Parse(string text) {
            if (text == null) throw new ArgumentNullException("text");
            int i = 0;
            object value = Value(text, ref i);
            Skip(text, ref i);
            // Only whitespace may follow the value, so "1 2" fails at position 2.
            if (i != text.Length) throw new FormatException("JSON: more after the value at " + i);
            return value;
        }

        static object Value(string s, ref int i) {
            Skip(s, ref i);
            if (i >= s.Length) throw new FormatException("JSON: the text ends early");
            switch (s[i]) {
                case '{': return Object(s, ref i);
                case '[': return Array(s, ref i);
                case '"': return Text(s, ref i);
                case 't': return Word(s, ref i, "true", true);
                case 'f': return Word(s, ref i, "false", false);
                case 'n': return Word(s, ref i, "null", null);
                // Anything unrecognised goes to Number, which throws if no number characters are
                // found.
                default: return Number(s, ref i);
            }
        }

        static Dictionary<string, object> Object(string s, ref int i) {
            // Keys compare ordinally; a repeated key keeps its last value.
            var result = new Dictionary<string, object>(StringComparer.Ordinal);
            i++; Skip(s, ref i);
            if (i < s.Length && s[i] == '}') { i++; return result; }
            while (true) {
                Skip(s, ref i);
                string key = Text(s, ref i);
                Skip(s, ref i); Expect(s, ref i, ':');
                result[key] = Value(s, ref i);
                Skip(s, ref i);
                // After a comma the loop requires another key, so a trailing comma, as in
                // {"a":1,}, fails in Text.
                if (i < s.Length && s[i] == ',') { i++; continue; }
                break;
            }
            Expect(s, ref i, '}');
            return result;
        }

        static List<object> Array(string s, ref int i) {
            var result = new List<object>();
            i++; Skip(s, ref i);
            if (i < s.Length && s[i] == ']') { i++; return result; }
            while (true) {
                result.Add(Value(s, ref i));
                Skip(s, ref i);
                // A trailing comma sends ']' to Value and then Number, which throws.
                if (i < s.Length && s[i] == ',') { i++; continue; }
                break;
            }
            Expect(s, ref i, ']');
            return result;
        }

        static string Text(string s, ref int i) {
            Expect(s, ref i, '"');
            var text = new StringBuilder();
            while (i < s.Length && s[i] != '"') {
                char c = s[i++];
                if (c != '\\') { text.Append(c); continue; }
                // A backslash at the very end stops the loop, and Expect then fails.
                if (i >= s.Length) break;
                switch (c = s[i++]) {
                    case 'n': text.Append('\n'); break;
                    case 't': text.Append('\t'); break;
                    case 'r': text.Append('\r'); break;
                    case 'b': text.Append('\b'); break;
                    case 'f': text.Append('\f'); break;
                    case 'u':
                        text.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        i += 4; break;
                    // Any other escaped character stands for itself, which covers \", \\ and \/.
                    default: text.Append(c); break;
                }
            }
            Expect(s, ref i, '"');
            return text.ToString();
        }

        static double Number(string s, ref int i) {
            int start = i;
            while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
            double value;
            if (i == start || !double.TryParse(s.Substring(start, i - start),
                    NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                throw new FormatException("JSON: not a value at " + start);
            return value;
        }

        static object Word(string s, ref int i, string word, object value) {
            // Checks the whole literal, so "tru" fails here.
            if (string.CompareOrdinal(s, i, word, 0, word.Length) != 0)
                throw new FormatException("JSON: not a value at " + i);
            i += word.Length;
            return value;
        }

        static void Expect(string s, ref int i, char c) {
            if (i >= s.Length || s[i] != c) throw new FormatException("JSON: '" + c + "' expected at " + i);
            i++;
        }

        /// <summary>
        /// char.IsWhiteSpace accepts more characters than the four JSON whitespace characters.
        /// </summary>
        static void Skip(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }
    }
}
