/*
 * Turns one table's SHOW CREATE TABLE text into a TableSchema. DdlParser.Parse walks the text line
 * by line and adds a ColumnSchema for each column definition, giving ordinals in declaration
 * order. It then resolves the PRIMARY KEY and UNIQUE KEY column names to those ordinals through
 * TableSchema.ColumnIndex. The closing parenthesis line supplies the AUTO_INCREMENT start and ends
 * the walk. ColumnIndex caches its name map on first use, so Parse depends on key lines coming
 * after every column line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace CallersBane.Server.Store
{
    /// <summary>
    /// Table layouts kept as their DDL. The SHOW CREATE TABLE text in the dump is the single source
    /// of truth for column order, types, nullability and defaults; keeping it exact lets the store
    /// hand back byte-identical DDL rather than a reconstruction.
    /// </summary>
    public sealed class ColumnSchema
    {
        public string Name;
        public int Ordinal;
        public string SqlType;                 // as written: int, varchar, enum, datetime ...
        public bool Nullable = true;
        public bool Unsigned;
        public bool AutoIncrement;
        public object Default;                 // typed default, already normalised to the column type
        public bool HasDefault;
        public bool DefaultCurrentTimestamp;
        public bool OnUpdateCurrentTimestamp;
        public string[] Members = Array.Empty<string>();   // enum members, decoded
        public ColumnKind Kind;

        public override string ToString() { return Name + " " + SqlType; }
    }

    public sealed class TableSchema
    {
        public string Name;
        public string Ddl;                     // original SHOW CREATE TABLE, verbatim
        public readonly List<ColumnSchema> Columns = new List<ColumnSchema>();
        public int[] PrimaryKey = Array.Empty<int>();        // ordinals; empty when the table has none
        public readonly List<int[]> UniqueKeys = new List<int[]>();   // each as column ordinals
        public long AutoIncrementStart = 1;
        private Dictionary<string, int> byName;   // built once the columns are complete

        /// <summary>Resolve a column by name, case-insensitively; -1 if absent.</summary>
        public int ColumnIndex(string name)
        {
            // The map is built on the first lookup and never rebuilt, so a column added after that
            // is not found. A later column with the same name, ignoring case, replaces the earlier
            // one.
            if (byName == null)
            {
                var built = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                foreach (ColumnSchema c in Columns) built[c.Name] = c.Ordinal;
                byName = built;
            }
            int at;
            return byName.TryGetValue(name, out at) ? at : -1;
        }

        public ColumnSchema Column(string name)
        {
            int i = ColumnIndex(name);
            // Unlike ColumnIndex, a missing name throws instead of returning -1.
            if (i < 0) throw new ArgumentException("Table " + Name + " has no column " + name);
            return Columns[i];
        }

        public int AutoIncrementColumn()
        {
            // The first AUTO_INCREMENT column in ordinal order wins. -1 means the table has none,
            // and Table then skips all id handling.
            foreach (ColumnSchema c in Columns) if (c.AutoIncrement) return c.Ordinal;
            return -1;
        }
    }

    /// <summary>
    /// Reads the parenthesised column list of the DDL (enum members, unsigned, NOT NULL,
    /// AUTO_INCREMENT, DEFAULT, ON UPDATE CURRENT_TIMESTAMP) and its primary and unique keys.
    /// </summary>
    public static class DdlParser
    {
        /// <summary>
        /// Argument text may hold single-quoted strings with backslash escapes or doubled quotes,
        /// so a parenthesis inside an enum member does not end the arguments. For example, "`score`
        /// int(11) NOT NULL DEFAULT '0'" gives name score, type int, args 11 and rest " NOT NULL
        /// DEFAULT '0'".
        /// </summary>
        private static readonly Regex ColumnLine = new Regex(
            "^`(?<name>[^`]+)`\\s+(?<type>[a-z]+)(?:\\((?<args>(?:[^()']|'(?:[^'\\\\]|\\\\.|'')*')*)\\))?(?<rest>.*)$",
            RegexOptions.Compiled);
        private static readonly Regex KeyColumns = new Regex("`([^`]+)`", RegexOptions.Compiled);
        /// <summary>
        /// Group 1 is the text between the quotes, still escaped.
        /// </summary>
        private static readonly Regex Quoted = new Regex("'((?:[^'\\\\]|\\\\.|'')*)'", RegexOptions.Compiled);

        public static TableSchema Parse(string createTable, TimeZoneInfo zone)
        {
            TableSchema schema = new TableSchema { Ddl = createTable };

            // Trim also drops any trailing carriage return that the split leaves on each line.
            string[] lines = createTable.Split('\n');
            // The first backticked name on the opening line is the table name.
            schema.Name = KeyColumns.Match(lines[0]).Groups[1].Value;  // CREATE TABLE `name` (

            for (int li = 1; li < lines.Length; li++)
            {
                // Dropping the trailing comma lets the last column or key match the same way as
                // the others.
                string line = lines[li].Trim().TrimEnd(',');
                if (line.StartsWith(")", StringComparison.Ordinal))
                {
                    // For ") ENGINE=InnoDB AUTO_INCREMENT=42 ..." the start becomes 42. Without
                    // that clause it stays 1, and any lines after this one are ignored.
                    Match m = Regex.Match(line, @"AUTO_INCREMENT=(\d+)");
                    if (m.Success) schema.AutoIncrementStart = long.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                    break;
                }
                if (line.StartsWith("PRIMARY KEY", StringComparison.Ordinal))
                    schema.PrimaryKey = Columns(schema, line.Substring("PRIMARY KEY".Length));
                else if (line.StartsWith("UNIQUE KEY", StringComparison.Ordinal))
                {
                    // The text starts at the parenthesis, so in "UNIQUE KEY `u_name` (`name`)" the
                    // index's own name is not read as a column.
                    string list = line.Substring(line.IndexOf('('));
                    schema.UniqueKeys.Add(Columns(schema, list));
                }
                else if (line.StartsWith("KEY", StringComparison.Ordinal) || line.StartsWith("INDEX", StringComparison.Ordinal)
                         || line.StartsWith("CONSTRAINT", StringComparison.Ordinal) || line.StartsWith("FULLTEXT", StringComparison.Ordinal))
                    continue;
                else
                {
                    Match m = ColumnLine.Match(line);
                    // Any line that is not a recognised key or index must be a column, and an
                    // unmatched one fails the whole parse.
                    if (!m.Success) throw new FormatException("Unparsed column definition in " + schema.Name + ": " + line);

                    var column = new ColumnSchema
                    {
                        Name = m.Groups["name"].Value,
                        Ordinal = schema.Columns.Count,
                        SqlType = m.Groups["type"].Value,
                    };
                    string rest = m.Groups["rest"].Value;
                    // Kind and Members are set before the DEFAULT clause is read, because the
                    // default is converted according to them.
                    column.Kind = KindOf(column.SqlType);

                    if (column.Kind == ColumnKind.Enum || column.Kind == ColumnKind.Set)
                    {
                        var members = new List<string>();
                        foreach (Match q in Quoted.Matches(m.Groups["args"].Value))
                            members.Add(SqlDumpReader.Unescape(q.Groups[1].Value));
                        column.Members = members.ToArray();
                    }

                    // The leading space makes the test match a separate "unsigned" word after the
                    // type.
                    column.Unsigned = rest.Contains(" unsigned");
                    column.Nullable = !rest.Contains("NOT NULL");
                    column.AutoIncrement = rest.Contains("AUTO_INCREMENT");
                    column.OnUpdateCurrentTimestamp = rest.Contains("ON UPDATE CURRENT_TIMESTAMP");
                    Match def = Regex.Match(rest, @"DEFAULT\s+('(?:[^'\\]|\\.|'')*'|NULL|CURRENT_TIMESTAMP|b'[01]+'|-?[0-9.]+)");
                    if (def.Success)
                    {
                        string literal = def.Groups[1].Value;
                        column.HasDefault = true;
                        if (literal == "CURRENT_TIMESTAMP") column.DefaultCurrentTimestamp = true;
                        else if (literal == "NULL") column.Default = null;
                        else if (literal.StartsWith("b'", StringComparison.Ordinal)) column.Default = Convert.ToInt64(literal.Substring(2, literal.Length - 3), 2);
                        else if (literal.StartsWith("'", StringComparison.Ordinal)) column.Default = Values.FromLiteralString(column, SqlDumpReader.Unescape(literal.Substring(1, literal.Length - 2)), zone);
                        else column.Default = Values.FromLiteralNumber(column, literal);
                    }

                    schema.Columns.Add(column);
                }
            }
            return schema;
        }

        private static int[] Columns(TableSchema t, string text)
        {
            var ordinals = new List<int>();
            // Names are looked up case-insensitively, and the ordinals keep the order listed in
            // the key.
            foreach (Match m in KeyColumns.Matches(text)) ordinals.Add(t.ColumnIndex(m.Groups[1].Value));
            return ordinals.ToArray();
        }

        /// <summary>
        /// The SQL type must match exactly, in lowercase. Decimal is stored as Double and bit as
        /// Integer. Any other type throws, which fails Parse.
        /// </summary>
        public static ColumnKind KindOf(string sqlType)
        {
            switch (sqlType)
            {
                case "tinyint": case "integer": case "smallint": case "mediumint": case "int": case "bit": case "bigint":
                    return ColumnKind.Integer;
                case "float": return ColumnKind.Float;
                case "decimal":
                case "double": return ColumnKind.Double;
                case "varchar": case "tinytext": case "longtext": case "char": case "text": case "mediumtext":
                    return ColumnKind.Text;
                case "enum": return ColumnKind.Enum;
                case "set": return ColumnKind.Set;
                case "datetime": case "timestamp": case "date": return ColumnKind.Temporal;
                case "tinyblob": case "longblob": case "varbinary": case "binary": case "blob": case "mediumblob":
                    return ColumnKind.Blob;
                default: throw new FormatException("Unsupported column type " + sqlType);
            }
        }
    }

}
