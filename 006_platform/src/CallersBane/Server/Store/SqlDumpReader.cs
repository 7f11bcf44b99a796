using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Blob = CallersBane.Server.Store.Blob;

namespace CallersBane.Server.Store;

// Reads mysqldump output and nothing else: CREATE TABLE followed by
// INSERT ... VALUES, one file at a time, without ever holding a whole file.
//
// A dump may be a single line far larger than a StreamReader can hold.  So:
//   * bytes are read in 1 MiB blocks,
//   * a row is turned into values, handed to the caller, and dropped,
//   * a string value is never a substring - it is built in a byte list,
//   * a hex blob value is never read at all: its location is recorded instead.
public sealed class SqlDumpReader
{
    readonly string path;
    readonly TimeZoneInfo zone;
    Stream stream;
    /// <summary>
    /// The block is 1 &lt;&lt; 20 bytes, or 1 MiB.  Peek(ahead) can only look as far ahead as this
    /// buffer holds.
    /// </summary>
    readonly byte[] buf = new byte[1 << 20];
    int pos, len;
    /// <summary>
    /// This is the file offset of buf[0].  Position = basePos + pos gives absolute offsets for
    /// error messages and for lazy blob locations.
    /// </summary>
    long basePos;
    readonly Dictionary<string, TableSchema> tables = new(StringComparer.Ordinal);
    readonly List<byte> scratch = new(256);

    public SqlDumpReader(string path, TimeZoneInfo zone) : this(path, zone, Array.Empty<TableSchema>())
    { }

    // Tables a dump inserts into may be known already - from the store.  The
    // dump's own CREATE TABLEs replace them.
    public SqlDumpReader(string path, TimeZoneInfo zone, IEnumerable<TableSchema> knownTables)
    {
        this.path = Path.GetFullPath(path);
        this.zone = zone;
        foreach (TableSchema t in knownTables) tables[t.Name] = t;
    }

    // Schemas discovered from CREATE TABLE statements, in dump order.
    public readonly List<TableSchema> Tables = new();

    /// <summary>
    /// A sentinel for a column the INSERT did not list, as distinct from NULL.  It is compared by
    /// reference.
    /// </summary>
    public static readonly object Missing = new();

    public void Read(Action<TableSchema, object[]> onRow)
    {
        Read(onRow, null);
    }

    // rowsOf decides from a table's name whether its rows should be built at all.
    // The CREATE TABLE statements are still read either way, and a skipped table
    // need not even be declared.
    public void Read(Action<TableSchema, object[]> onRow, Func<string, bool> rowsOf)
    {
        stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 1 << 16);
        try
        {
            // Each Read reopens the file and starts again from byte 0, so Read can be called more
            // than once.  Tables, however, keeps growing each time.
            pos = len = 0; basePos = 0;
            while (true)
            {
                SkipWhitespace();
                int b = Peek();
                if (b < 0) break;
                // Comments are skipped before the keywords are tested, so a commented-out
                // statement is never parsed.
                if (b == '-' && Peek(1) == '-') { SkipLine(); continue; }
                if (b == '/' && Peek(1) == '*') { SkipBlockComment(); continue; }

                if (Matches("CREATE TABLE"))
                {
                    TableSchema table = DdlParser.Parse(ReadStatementText(), zone);
                    tables[table.Name] = table;
                    Tables.Add(table);
                }
                else if (Matches("INSERT INTO"))
                    ReadInsert(onRow, rowsOf);
                else
                    SkipStatement();
            }
        }
        finally { stream.Dispose(); }
    }

    // --- stream primitives ---

    bool Fill()
    {
        if (pos < len) return true;
        // Fill only refills once the buffer has been fully consumed.  basePos then moves forward
        // by the whole block.
        basePos += len;
        len = stream.Read(buf, 0, buf.Length);
        pos = 0;
        return len > 0;
    }

    int Peek()
    {
        if (pos >= len && !Fill()) return -1;
        return buf[pos];
    }

    // Looks ahead without moving, keeping the unread bytes at the front of the buffer.
    int Peek(int ahead)
    {
        // The shift below has to update basePos as well as pos, or Position would drift after
        // every lookahead.
        if (pos + ahead < len) return buf[pos + ahead];
        int kept = len - pos;
        Buffer.BlockCopy(buf, pos, buf, 0, kept);
        basePos += pos;
        pos = 0;
        len = kept;
        int n = stream.Read(buf, len, buf.Length - len);
        if (n > 0) len += n;
        // If the requested byte is still out of reach after the shift, it means end of file.  This
        // is also the answer when ahead is the full buffer size or more.
        return ahead < len ? buf[ahead] : -1;
    }

    int Next()
    {
        if (pos >= len && !Fill()) return -1;
        return buf[pos++];
    }

    long Position => basePos + pos;

    void Expect(char c)
    {
        SkipWhitespace();
        int b = Next();
        if (b != c)
            throw new FormatException($"Expected '{c}' at byte {Position - 1} but found '{(char)b}'");
    }

    void SkipWhitespace()
    {
        while (true)
        {
            int b = Peek();
            if (b != ' ' && b != '\t' && b != '\r' && b != '\n') break;
            pos++;
        }
    }

    void SkipLine()
    {
        int b;
        do { b = Next(); } while (b >= 0 && b != '\n');
    }

    void SkipBlockComment()
    {
        pos += 2;
        int prev = 0, b;
        while ((b = Next()) >= 0)
        {
            if (prev == '*' && b == '/') break;
            prev = b;
        }
        SkipWhitespace();
        if (Peek() == ';') pos++;
    }

    // Whether the stream is at the keyword, without moving.
    bool Matches(string keyword)
    {
        for (int i = 0; i < keyword.Length; i++)
            if (Peek(i) != keyword[i]) return false;
        return true;
    }

    // Skips to the next ';' that is not inside a quoted string.
    void SkipStatement()
    {
        int b;
        while ((b = Next()) >= 0)
        {
            if (b == ';') return;
            // Quotes are skipped so that a ';' inside a string value does not end the statement
            // early.
            if (b == '\'' || b == '"' || b == '`') SkipQuoted(b);
        }
    }

    void SkipQuoted(int quote)
    {
        int b;
        while ((b = Next()) >= 0)
        {
            // Identifiers cannot contain backslash escapes.
            if (b == '\\' && quote != '`') { Next(); continue; }
            if (b == quote)
            {
                // A doubled quote is a literal quote, not the close of the string.
                if (Peek() == quote) { pos++; continue; }  // doubled quote
                return;
            }
        }
    }

    // The whole text of one statement, for the DDL parser.
    string ReadStatementText()
    {
        var sb = new List<byte>(1024);
        int b, quote = 0;
        while ((b = Next()) >= 0)
        {
            if (quote != 0)
            {
                sb.Add((byte)b);
                // The escaped byte is copied without being checked, so an escaped quote does not
                // close the string.
                if (b == '\\' && quote != '`') { sb.Add((byte)Next()); continue; }
                if (b == quote) quote = 0;
                continue;
            }
            if (b == ';') break;
            if (b == '\'' || b == '"' || b == '`') quote = b;
            sb.Add((byte)b);
        }
        // DDL is plain ASCII, but a comment might not be.
        return Encoding.UTF8.GetString(sb.ToArray()).Replace("\r\n", "\n");
    }

    string ReadIdentifier()
    {
        SkipWhitespace();
        if (Next() != '`') throw new FormatException("Expected identifier at " + (Position - 1));
        scratch.Clear();
        int b;
        while ((b = Next()) >= 0 && b != '`') scratch.Add((byte)b);
        return Encoding.UTF8.GetString(scratch.ToArray());
    }

    void ReadInsert(Action<TableSchema, object[]> onRow, Func<string, bool> rowsOf)
    {
        // Matches has only peeked so far.  This consumes the keyword it confirmed.
        pos += "INSERT INTO".Length;
        string name = ReadIdentifier();
        // A skipped table is checked before the schema lookup, which is why its CREATE TABLE need
        // not exist.
        if (rowsOf != null && !rowsOf(name))
        {
            SkipStatement();
            return;
        }
        if (!tables.TryGetValue(name, out TableSchema table))
            throw new FormatException("INSERT into unknown table " + name);

        // Column list: written, or the full set in declaration order.
        var indices = new List<int>();
        SkipWhitespace();
        if (Peek() == '(')
        {
            pos++;
            while (true)
            {
                int idx = table.ColumnIndex(ReadIdentifier());
                if (idx < 0) throw new FormatException("Unknown column in INSERT into " + name);
                indices.Add(idx);
                SkipWhitespace();
                int c = Next();
                if (c == ')') break;
                if (c != ',') throw new FormatException("Bad column list in INSERT into " + name);
            }
        }
        else
            foreach (ColumnSchema c in table.Columns) indices.Add(c.Ordinal);

        SkipWhitespace();
        if (!Matches("VALUES")) throw new FormatException("Expected VALUES in INSERT into " + name);
        pos += "VALUES".Length;

        while (true)
        {
            Expect('(');
            var row = new object[table.Columns.Count];
            // Unlisted columns stay Missing rather than null, so the caller can apply defaults or
            // attach a blob file.
            for (int i = 0; i < row.Length; i++) row[i] = Missing;
            for (int i = 0; i < indices.Count; i++)
            {
                if (i > 0) Expect(',');
                ColumnSchema col = table.Columns[indices[i]];
                row[col.Ordinal] = ReadValue(col);
            }
            Expect(')');
            // The row array is handed off and not reused, so a callback may keep it.
            onRow(table, row);

            SkipWhitespace();
            int b = Next();
            if (b == ';') break;
            if (b != ',') throw new FormatException($"Expected ',' or ';' after a row of {name} at {Position - 1}");
        }
    }

    object ReadValue(ColumnSchema col)
    {
        SkipWhitespace();
        int b = Peek();

        if (b == '\'')
        {
            pos++;
            string text = ReadString();
            // A quoted blob holds the unescaped bytes exactly as read, which ReadString leaves in
            // scratch.
            return col.Kind == ColumnKind.Blob
                ? (object)new Blob(scratch.ToArray())
                : Values.FromLiteralString(col, text, zone);
        }

        if (b == '_' && Matches("_binary"))            // _binary 0xAB
        {
            pos += "_binary".Length;
            SkipWhitespace();
            // The prefix is dropped, and the literal that follows is read as usual for the same
            // column.
            return ReadValue(col);
        }

        if (b == '0' && (Peek(1) == 'x' || Peek(1) == 'X'))
        {
            pos += 2;
            // The location is taken after "0x", so the blob points at the first hex digit.
            // replaced counts hex digits, not bytes: 0xABCD gives 4.
            long start = Position;
            int replaced = 0;
            while (true)
            {
                int h = Peek();
                if (h is (>= '0' and <= '9') or (>= 'A' and <= 'F') or (>= 'a' and <= 'f'))
                {
                    pos++;
                    replaced++;
                    continue;
                }
                break;
            }
            if (col.Kind == ColumnKind.Blob)
                return new Blob(path, start, replaced);
            throw new FormatException("Hex literal for non-blob column " + col);
        }

        if ((b == 'b' || b == 'B') && Peek(1) == '\'')   // b'1'
        {
            pos += 2;
            long v = 0;
            int c;
            while ((c = Next()) is '0' or '1') v = v * 2 + (c - '0');
            return v;
        }

        if (Matches("NULL")) { pos += 4; return null; }

        // A number: digits, sign, dot, exponent.
        scratch.Clear();
        while (true)
        {
            int h = Peek();
            // The scan is lenient: any run of these characters is collected, and FromLiteralNumber
            // decides whether it is valid.
            if (h is (>= '0' and <= '9') or '-' or '+' or '.' or 'e' or 'E')
            {
                scratch.Add((byte)h);
                pos++;
                continue;
            }
            break;
        }
        if (scratch.Count == 0)
            throw new FormatException("Unexpected value at byte " + Position + " for " + col);
        return Values.FromLiteralNumber(col, Encoding.ASCII.GetString(scratch.ToArray()));
    }

    string ReadString()
    {
        scratch.Clear();
        while (true)
        {
            int b = Next();
            if (b < 0) throw new FormatException("Unterminated string in " + path);
            if (b == '\'')
            {
                // Inside a string, '' stands for a single quote.
                if (Peek() == '\'') { pos++; scratch.Add((byte)'\''); continue; }
                return Encoding.UTF8.GetString(scratch.ToArray());
            }
            if (b == '\\')
            {
                int e = Next();
                switch (e)
                {
                    case '0': scratch.Add(0); break;
                    case 'b': scratch.Add(8); break;
                    case 'n': scratch.Add(10); break;
                    case 'r': scratch.Add(13); break;
                    case 't': scratch.Add(9); break;
                    case 'Z': scratch.Add(26); break;
                    // Kept with the backslash, as MySQL keeps them.
                    case '%': scratch.Add((byte)'\\'); scratch.Add((byte)'%'); break;
                    case '_': scratch.Add((byte)'\\'); scratch.Add((byte)'_'); break;
                    // An escape at end of stream gives e = -1, which is stored as byte 255.
                    default: scratch.Add((byte)e); break;  // \\ \' and anything stray
                }
                continue;
            }
            scratch.Add((byte)b);
        }
    }

    // The same unescaping as ReadString, on text already read.
    public static string Unescape(string s)
    {
        var sb = new StringBuilder(s.Length);
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (c == '\'' && i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i++; continue; }
            // A trailing lone backslash is kept as it is.
            if (c != '\\' || i + 1 >= s.Length) { sb.Append(c); continue; }
            char e = s[++i];
            switch (e)
            {
                case '0': sb.Append('\0'); break;
                case 'b': sb.Append('\b'); break;
                case 'n': sb.Append('\n'); break;
                case 'r': sb.Append('\r'); break;
                case 't': sb.Append('\t'); break;
                case 'Z': sb.Append((char)26); break;
                case '%': sb.Append(@"\%"); break;
                case '_': sb.Append(@"\_"); break;
                default: sb.Append(e); break;
            }
        }
        return sb.ToString();
    }
}
