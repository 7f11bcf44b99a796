using System;
using System.Collections.Generic;
using System.Globalization;

namespace CallersBane.Server.Store
{
    /// <summary>
    /// One unit of work: a private write set per table, applied or discarded as a whole.
    /// Commit applies the whole set under the database lock and Rollback discards it.
    /// </summary>
    public sealed class Transaction
    {
        private readonly Database db;
        private bool done;

        // a null value marks a deletion
        internal readonly Dictionary<Table, WriteSet> Writes = new Dictionary<Table, WriteSet>();

        internal Transaction(Database db) { this.db = db; }

        public Database Database { get { return db; } }
        public bool IsActive { get { return !done; } }

        internal sealed class WriteSet
        {
            public readonly Dictionary<RowKey, object[]> Rows = new Dictionary<RowKey, object[]>();
            public readonly Dictionary<RowKey, Patch> Patches = new Dictionary<RowKey, Patch>();
        }

        /// <summary>The columns a statement changed, kept so concurrent updates merge rather than overwrite.</summary>
        internal sealed class Patch
        {
            public readonly bool[] Changed;
            public readonly object[] Values;
            public readonly object[] Expected;
            public readonly bool[] Balance;
            public Patch(int columns) { Changed = new bool[columns]; Values = new object[columns]; Expected = new object[columns]; Balance = new bool[columns]; }

            /// <summary>Record a statement writing a value expected to be the one observed.</summary>
            public void Set(int column, object value, object seen, bool balance)
            {
                // The first statement to touch a column fixes its expected value and balance flag;
                // later statements only replace the target value.
                if (!Changed[column])
                {
                    Changed[column] = true;
                    Expected[column] = seen;
                    Balance[column] = balance;
                }
                Values[column] = value;
                // back at the observed value: no intent to change it any more
                if (object.Equals(value, Expected[column])) Changed[column] = false;
            }
        }

        internal bool IsEmpty
        {
            // Patches alone do not count; only staged rows make a transaction non-empty.
            get { foreach (WriteSet ws in Writes.Values) if (ws.Rows.Count > 0) return false; return true; }
        }

        internal WriteSet WriteSetFor(Table t) { WriteSet ws; return Writes.TryGetValue(t, out ws) ? ws : null; }

        internal bool TryGetWrite(Table t, RowKey key, out object[] row)
        {
            row = null;
            WriteSet ws;
            return Writes.TryGetValue(t, out ws) && ws.Rows.TryGetValue(key, out row);
        }

        private WriteSet For(Table t)
        {
            if (done) throw new InvalidOperationException("Transaction is not active");
            WriteSet ws;
            if (!Writes.TryGetValue(t, out ws)) Writes[t] = ws = new WriteSet();
            return ws;
        }

        // ------------------------------------------------------------------
        // writes

        /// <summary>
        /// Insert a row. assigned[i] false means take the column default (NULL, the type default, or a
        /// generated id) rather than values[i] - so an explicit NULL is distinguishable from an omitted
        /// column.
        /// </summary>
        public object[] Insert(Table t, object[] values, bool[] assigned = null)
        {
            TableSchema s = t.Schema;
            var row = new object[s.Columns.Count];
            for (int c = 0; c < row.Length; c++)
            {
                ColumnSchema column = s.Columns[c];
                object v = assigned == null || assigned[c] ? values[c] : Table.DefaultValue(column);
                // An explicit 0 or NULL in an auto-increment column asks for a fresh id, matching
                // MySQL's default SQL mode.
                if (column.AutoIncrement && (v == null || (v is long && (long)v == 0))) v = t.AllocateId();
                if (v == null && !column.Nullable)
                {
                    // a bare TIMESTAMP column takes the current time; any other NOT NULL column rejects NULL
                    if (column.Kind == ColumnKind.Temporal && column.SqlType == "timestamp") v = Database.Now();
                    else throw new StoreException("Column '" + column.Name + "' cannot be null");
                }
                row[c] = Normalize(column, v);
            }

            RowKey key = RowKey.Of(s, row);
            WriteSet ws = For(t);
            object[] existing;
            // A deletion staged in this transaction frees the key even if a committed row still
            // holds it; otherwise the committed row counts.
            if ((ws.Rows.TryGetValue(key, out existing) ? existing != null : t.GetCommitted(key) != null))
                throw new StoreException("Duplicate entry '" + key + "' for key 'PRIMARY'");

            ws.Rows[key] = row;
            // An inserted row replaces whole state, so no patch may merge against it at commit.
            ws.Patches.Remove(key);
            return row;
        }

        /// <summary>Update one row by primary key. assigned says which values are real assignments rather than the observed value.</summary>
        /// <param name="expected">The row the statement's WHERE selected; defaults to the row now.</param>
        /// <param name="balance">Columns to repair on conflict: the delta against expected is applied to the committed row.</param>
        public object[] Update(Table t, RowKey key, object[] values, bool[] assigned = null, object[] expected = null, bool[] balance = null)
        {
            object[] current = t.Get(key, this);
            if (current == null) throw new StoreException("Row " + key + " of " + t.Name + " does not exist");
            TableSchema s = t.Schema;
            WriteSet ws = WriteSetFor(t);
            Patch patch;
            // carry the columns an earlier statement in this transaction already changed, as non-assigned
            Patch carried = null;
            // A new patch is started when the row is committed-only; a row already staged keeps
            // its patch, and one staged without a patch (inserted here) keeps none.
            if ((ws == null || !ws.Rows.ContainsKey(key) || ws.Patches.TryGetValue(key, out carried)) && carried == null)
                patch = new Patch(current.Length);
            else
                patch = carried;
            var row = (object[])current.Clone();
            bool any = false;
            for (int c = 0; c < row.Length; c++)
            {
                if (assigned != null && !assigned[c]) continue;
                ColumnSchema column = s.Columns[c];
                object wanted = values[c];
                if (wanted == null && !column.Nullable)
                {
                    if (column.Kind == ColumnKind.Temporal && column.SqlType == "timestamp") wanted = Database.Now();
                    else throw new StoreException("Column '" + column.Name + "' cannot be null");
                }
                wanted = Normalize(column, wanted);
                // With an expected row, a column is compared with what the WHERE saw rather than
                // the current value.
                object was = expected != null ? Normalize(column, expected[c]) : current[c];
                if (object.Equals(wanted, was)) continue;
                bool balancing = balance != null && balance[c];
                if (balancing && column.Kind != ColumnKind.Integer) throw new StoreException("Balance column '" + column.Name + "' is not an integer");
                any = true;
                row[c] = wanted;
                if (patch != null) patch.Set(c, wanted, was, balancing);
            }
            // Nothing changed: nothing is staged and on-update timestamps stay put.
            if (!any) return current;
            // ON UPDATE CURRENT_TIMESTAMP columns follow the changes this statement made
            foreach (ColumnSchema column in s.Columns)
                if (column.OnUpdateCurrentTimestamp && assigned != null && !assigned[column.Ordinal])
                {
                    row[column.Ordinal] = Database.Now();
                    if (patch != null) patch.Set(column.Ordinal, row[column.Ordinal], current[column.Ordinal], false);
                }

            RowKey newKey = RowKey.Of(s, row);
            ws = For(t);
            if (!newKey.Equals(key))
            {
                // the new key is checked for a collision before the old row goes
                object[] clash;
                if (ws.Rows.TryGetValue(newKey, out clash) ? clash != null : t.GetCommitted(newKey) != null)
                    throw new StoreException("Duplicate entry '" + newKey + "' for key 'PRIMARY'");
                ws.Rows[key] = null;
                ws.Patches.Remove(key);
            }
            else if (patch != null) ws.Patches[key] = patch;
            ws.Rows[newKey] = row;
            return row;
        }

        public bool Delete(Table t, RowKey key)
        {
            if (t.Get(key, this) == null) return false;
            WriteSet ws = For(t);
            ws.Rows[key] = null;
            ws.Patches.Remove(key);
            return true;
        }

        /// <summary>Milliseconds rounded down to whole seconds; TIMESTAMP columns hold no fraction.</summary>
        internal static long WholeSeconds(long ms) { return ms - (ms % 1000 + 1000) % 1000; }

        /// <summary>
        /// MySQL 5.7 default CURRENT_TIMESTAMP on a DATETIME column stores whole seconds, half-up.
        /// </summary>
        internal static long RoundToSeconds(long ms)
        {
            long floor = WholeSeconds(ms);
            long frac = ms - floor;
            // Rounds half away from zero: 1500 becomes 2000, -1500 becomes -2000, -1499 becomes
            // -1000.
            return ms >= 0 ? (frac >= 500 ? floor + 1000 : floor) : (frac <= 500 ? floor : floor + 1000);
        }

        // ------------------------------------------------------------------
        // value checks and normalisation

        /// <summary>Bring a value to the column's CLR type, enforcing enum membership like MySQL's ERROR 1265.</summary>
        public static object Normalize(ColumnSchema c, object v)
        {
            if (v == null) return null;
            switch (c.Kind)
            {
                case ColumnKind.Integer: return v is bool ? ((bool)v ? 1L : 0L) : Convert.ToInt64(v, CultureInfo.InvariantCulture);
                case ColumnKind.Float: return Convert.ToSingle(v, CultureInfo.InvariantCulture);
                case ColumnKind.Double: return Convert.ToDouble(v, CultureInfo.InvariantCulture);
                case ColumnKind.Temporal:
                    {
                        long ms = Convert.ToInt64(v, CultureInfo.InvariantCulture);
                        // DATETIME and TIMESTAMP hold no fraction; other temporal kinds keep the
                        // milliseconds.
                        return c.SqlType == "timestamp" || c.SqlType == "datetime" ? RoundToSeconds(ms) : ms;
                    }
                case ColumnKind.Enum:
                    {
                        string text = v.ToString();
                        foreach (string member in c.Members)
                            if (Collation.Equal(member, text)) return member;   // canonical member
                        throw new StoreException("Data truncated for column '" + c.Name + "': '" + text + "'");
                    }
                case ColumnKind.Blob:
                    return v is byte[] ? (object)new Blob((byte[])v) : v;
                default: return v is string ? (string)v : Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }

        // ------------------------------------------------------------------

        /// <summary>Apply every staged change atomically and make it durable.</summary>
        public void Commit()
        {
            if (done) return;
            // Marked done before the database commit, so a commit that throws cannot be committed
            // again, and the transaction is unusable either way.
            done = true;
            db.Commit(this);
        }

        /// <summary>Discard every staged change.</summary>
        public void Rollback()
        {
            done = true;
            Writes.Clear();
        }
    }
}
