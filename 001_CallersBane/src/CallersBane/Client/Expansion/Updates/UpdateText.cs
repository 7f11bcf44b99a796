using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CallersBane.Client.Expansion.Updates
{
    /// <summary>
    /// The line grammar the update documents share. Malformed input is one thrown exception type
    /// throughout, so structure is enforced here and nowhere later.
    /// </summary>
    internal static class UpdateText
    {
        /// <summary>Split into LF-terminated lines; a missing final terminator is tolerated, a CR is malformed.</summary>
        public static List<string> Lines(string text)
        {
            if (text == null)
                throw new FormatException("no text");
            // Any CR is rejected, so CRLF text fails outright instead of leaving a trailing CR in
            // each field.
            if (text.IndexOf('\r') >= 0)
                throw new FormatException("CR in an update document (LF line endings only)");
            List<string> lines = new List<string>(text.Split('\n'));
            // Only one trailing empty entry is dropped, so "a\n\n" still yields a blank line for
            // the caller to reject.
            if (lines.Count > 0 && lines[lines.Count - 1].Length == 0)
                lines.RemoveAt(lines.Count - 1);
            return lines;
        }

        /// <summary>
        /// An unknown record of the manifest's own grammar -- lowercase dash-separated words before
        /// the first space -- skipped by any reader of the format.
        /// </summary>
        public static bool IsExtension(string line)
        {
            int at = line.IndexOf(' ');
            // Needs a non-empty key and something after the space; "x " is not an extension
            // record.
            if (at <= 0 || at == line.Length - 1)
                return false;
            for (int i = 0; i < at; i++)
            {
                char c = line[i];
                if (c < 'a' || c > 'z')
                    if (c != '-')
                        return false;
            }
            return true;
        }

        public static string[] Fields(string line, int count)
        {
            // With this limit the last field keeps any spaces; fewer spaces than count - 1 gives
            // fewer fields and throws.
            string[] fields = line.Split(new char[] { ' ' }, count);
            if (fields.Length != count)
                throw new FormatException("expected " + count + " fields: " + line);
            foreach (string field in fields)
                if (field.Length == 0)
                    throw new FormatException("an empty field: " + line);
            return fields;
        }

        /// <summary>The remainder of a record introduced by a named key ("bestPatch b761" -> "b761", never "").</summary>
        public static string Value(string line, string key)
        {
            string prefix = key + " ";
            // Also rejects the key followed by only a space, so the value is never empty.
            if (line == null || !line.StartsWith(prefix, StringComparison.Ordinal) || line.Length == prefix.Length)
                throw new FormatException("expected \"" + key + " ...\": " + line);
            return line.Substring(prefix.Length);
        }

        public static long Long(string s)
        {
            long value;
            // NumberStyles.None allows digits only: no sign, space or separators.
            if (!long.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out value))
                throw new FormatException("not a number: " + s);
            return value;
        }

        public static bool IsSha256(string s)
        {
            if (s == null || s.Length != 64)
                return false;
            foreach (char c in s)
                if ((c < '0' || c > '9') && (c < 'a' || c > 'f'))
                    return false;
            return true;
        }

        public static string Sha256(string s)
        {
            if (!IsSha256(s))
                throw new FormatException("not a SHA-256 (64 lowercase hex digits): " + s);
            return s;
        }

        public static string Hex(byte[] bytes)
        {
            StringBuilder hex = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                hex.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            return hex.ToString();
        }

        /// <summary>
        /// A path inside a build: relative, forward-slash, no segment Windows could misread, and nothing
        /// that is not printable ASCII.
        /// </summary>
        public static string RelativePath(string path)
        {
            // A leading slash, a trailing slash, and empty or "." / ".." segments are all refused,
            // so a path cannot climb out of the build root.
            if (string.IsNullOrEmpty(path) || path[0] == '/' || path[path.Length - 1] == '/')
                throw new FormatException("not a relative path: " + path);
            foreach (char c in path)
                if (c < ' ' || c > '~' || "\\:*?\"<>|%".IndexOf(c) >= 0)
                    throw new FormatException("a character a build path may not hold: " + path);
            foreach (string segment in path.Split('/'))
                if (segment.Length == 0 || segment == "." || segment == ".."
                    || segment[segment.Length - 1] == ' ' || segment[segment.Length - 1] == '.')
                    throw new FormatException("a path segment a build path may not hold: " + path);
            return path;
        }
    }
}
