using System;
using System.Collections.Generic;
using System.Globalization;

namespace CallersBane.Server.Store
{
    /// <summary>
    /// Conversions between SQL literal text (what the client writes in a query), column values
    /// (what the store keeps in rows) and wire strings (what goes back to the client).
    /// </summary>
    public static class Values
    {
        /// <summary>Start of epoch milliseconds.</summary>
        static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// A quoted literal written in the query, converted for a column of the given kind.
        /// </summary>
        public static object FromLiteralString(ColumnSchema c, string s, TimeZoneInfo zone)
        {
            switch (c.Kind)
            {
                // Only a leading sign is allowed, so "1.5" or " 7" in quotes throws
                // FormatException for an integer column.
                case ColumnKind.Integer: return long.Parse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
                case ColumnKind.Float: return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
                case ColumnKind.Double: return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
                case ColumnKind.Temporal: return ParseTemporal(s, zone);
                // A quoted literal for a blob column is stored as its UTF-8 bytes, not decoded as
                // hex.
                case ColumnKind.Blob: return new Blob(System.Text.Encoding.UTF8.GetBytes(s));
                default: return s;   // text, enum and set are strings
            }
        }

        /// <summary>
        /// An unquoted numeric literal, converted to the column type.
        /// </summary>
        public static object FromLiteralNumber(ColumnSchema c, string s)
        {
            switch (c.Kind)
            {
                case ColumnKind.Integer:
                    // A fraction or exponent goes through double and rounds to the nearest even
                    // value at a half: 2.5 gives 2, 3.5 gives 4. Exponents past the long range are
                    // not guarded.
                    return s.IndexOfAny(new[] { '.', 'e', 'E' }) >= 0
                        ? (object)(long)Math.Round(double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture))
                        : long.Parse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
                case ColumnKind.Float: return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
                case ColumnKind.Double: return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
                case ColumnKind.Text: case ColumnKind.Enum: case ColumnKind.Set: return s;
                // A bare number for a temporal column is read as epoch milliseconds, not as a
                // date.
                case ColumnKind.Temporal: return long.Parse(s, CultureInfo.InvariantCulture);
                default: throw new FormatException("Number literal " + s + " for " + c);
            }
        }

        public static long ParseTemporal(string s, TimeZoneInfo zone)
        {
            // The zero date is stored as 0, the epoch itself; it is not told apart from a real
            // 1970-01-01 00:00:00 UTC.
            if (s.StartsWith("0000-00-00", StringComparison.Ordinal)) return 0;
            // FFFFFF also takes fewer fractional digits, so ".5" parses as half a second.
            string[] formats = { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFF", "yyyy-MM-dd" };
            var local = DateTime.ParseExact(s, formats, CultureInfo.InvariantCulture, DateTimeStyles.None);
            return ToMillis(local, zone);
        }

        public static long ToMillis(DateTime local, TimeZoneInfo zone)
        {
            // Unspecified kind makes ConvertTimeToUtc read the value in the given zone, not in the
            // machine's local zone.
            local = DateTime.SpecifyKind(local, DateTimeKind.Unspecified);
            // A time inside a spring-forward gap would make ConvertTimeToUtc throw; one hour later
            // lands past a one-hour gap.
            if (zone.IsInvalidTime(local)) local = local.AddHours(1);   // spring forward gap: move it on
            return (long)(TimeZoneInfo.ConvertTimeToUtc(local, zone) - Epoch).TotalMilliseconds;
        }

        /// <summary>A DATETIME as MySQL would write it with no fractional seconds, in the session zone.</summary>
        public static string FormatTemporal(long millis, TimeZoneInfo zone)
        {
            // Fractional milliseconds are dropped by the format, so 1500 ms past a second prints
            // as that second.
            var local = TimeZoneInfo.ConvertTimeFromUtc(Epoch.AddMilliseconds(millis), zone);
            return local.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Compares two column values: strings by collation, numbers numerically, booleans
        /// against booleans, and a number against a numeric string.
        /// </summary>
        public static int Compare(object a, object b)
        {
            if (a is string sa && b is string sb) return Collation.Compare(sa, sb);
            // Two longs compare exactly here; through double, values past 2^53 such as
            // 9007199254740993 and 9007199254740992 would look equal.
            if (a is long la && b is long lb) return la.CompareTo(lb);   // keys stay exact past 2^53
            if (IsNumeric(a) && IsNumeric(b))
                return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
            if (a is bool ba && b is bool bb) return ba.CompareTo(bb);
            // The string side is converted from its leading numeric part, so 5 compares equal to
            // "5abc", and a string with no number reads as 0.
            if (IsNumeric(a) && b is string ns) return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(ToDoubleLoose(ns));
            if (a is string ns2 && IsNumeric(b)) return ToDoubleLoose(ns2).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
            // Any other pairing, such as a Blob against a number, throws rather than ordering.
            throw new ArgumentException("Can't compare " + a.GetType() + " with " + b.GetType());
        }

        /// <summary>An enum value's rank: its 1-based position in the schema's member list, 0 for unknown.</summary>
        public static int EnumIndex(ColumnSchema c, string value)
        {
            // A value not among the members ranks 0, below every declared member.
            for (int i = 0; i < c.Members.Length; i++)
                if (Collation.Equal(c.Members[i], value)) return i + 1;
            return 0;
        }

        /// <summary>
        /// SQL "=" between two values: either being NULL makes the comparison false.
        /// </summary>
        public static bool SqlEquals(object a, object b) => a != null && b != null && Compare(a, b) == 0;

        public static bool IsNumeric(object o) => o is long || o is int || o is short || o is byte
            || o is sbyte || o is double || o is float || o is decimal;

        /// <summary>MySQL compares a numeric against a string by converting the string's leading part.</summary>
        static double ToDoubleLoose(string s)
        {
            int i = 0;
            while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.' || s[i] == '-' || s[i] == '+' || s[i] == 'e' || s[i] == 'E')) i++;
            return double.TryParse(s.Substring(0, i), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
        }
    }

    /// <summary>
    /// Orders two keys column by column, with enum columns in their declared order.
    /// </summary>
    public sealed class RowKeyComparer : IComparer<RowKey>
    {
        private readonly ColumnSchema[] columns;

        /// <summary>
        /// Columns are kept in key order so column i matches key part i.
        /// </summary>
        public RowKeyComparer(TableSchema schema) => columns = Array.ConvertAll(schema.PrimaryKey, i => schema.Columns[i]);

        public int Compare(RowKey x, RowKey y) => RowKey.Compare(x, y, columns);
    }

    /// <summary>
    /// A row's primary key as a comparable value. Numbers are compared numerically rather than
    /// by box type.
    /// </summary>
    public sealed class RowKey : IComparable<RowKey>, IEquatable<RowKey>
    {
        public readonly object[] Parts;

        public RowKey(params object[] parts) { Parts = parts; }

        public static RowKey Of(TableSchema t, object[] row)
        {
            var parts = new object[t.PrimaryKey.Length];
            for (int j = 0; j < parts.Length; j++) parts[j] = row[t.PrimaryKey[j]];
            return new RowKey(parts);
        }

        /// <summary>
        /// Without a schema, enum parts compare as strings by collation, which can order them
        /// differently from RowKeyComparer.
        /// </summary>
        public int CompareTo(RowKey other) => Compare(this, other, null);

        /// <summary>
        /// Compares two keys part by part. With <paramref name="columns"/> given, an enum column
        /// compares by its declared rank rather than as a string.
        /// </summary>
        public static int Compare(RowKey x, RowKey y, ColumnSchema[] columns)
        {
            // Assumes y has at least as many parts as x; keys of one table always have the same
            // count.
            for (int i = 0; i < x.Parts.Length; i++)
            {
                object a = x.Parts[i], b = y.Parts[i];
                if (a == null || b == null)        // NULLs sort first
                {
                    if (a != null || b != null) return a == null ? -1 : 1;
                    continue;
                }
                // Enum rank is used only when both parts are strings; two unknown members both
                // rank 0 and compare equal.
                int c = columns != null && columns[i].Kind == ColumnKind.Enum && a is string ea && b is string eb
                    ? Values.EnumIndex(columns[i], ea).CompareTo(Values.EnumIndex(columns[i], eb))
                    : Values.Compare(a, b);
                if (c != 0) return c;
            }
            return 0;
        }

        /// <summary>
        /// Equality goes through collation and numeric comparison, so "abc" equals "ABC " and 1L
        /// equals 1.0.
        /// </summary>
        public bool Equals(RowKey other) => other != null && CompareTo(other) == 0;
        public override bool Equals(object obj) => obj is RowKey k && Equals(k);

        public override int GetHashCode()
        {
            int h = 17;
            foreach (var p in Parts)
            {
                // String parts hash by collation key so that spellings the collation treats as
                // equal meet in the same bucket.
                int part = p is string s ? Collation.Key(s).GetHashCode()
                    : (p == null ? 0 : Convert.ToDouble(p, CultureInfo.InvariantCulture).GetHashCode());
                h = h * 31 + part;
            }
            return h;
        }

        public override string ToString() => string.Join(",", Array.ConvertAll(Parts, p => p?.ToString() ?? "NULL"));
    }
}
