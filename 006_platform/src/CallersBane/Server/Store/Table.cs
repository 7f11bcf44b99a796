using System;
using System.Collections.Generic;
using System.Globalization;

namespace CallersBane.Server.Store
{
    /// <summary>
    /// A committed table. Rows are kept in an ordered map in primary key order so a range scan is a
    /// contiguous walk. Reads that take no transaction go straight to committed state.
    /// </summary>
    public sealed class Table
    {
        public readonly TableSchema Schema;
        /// <summary>
        /// Ordered by KeyComparer, so enumerating the values is primary key order; Select and
        /// SnapshotRows rely on that.
        /// </summary>
        private readonly SortedDictionary<RowKey, object[]> rows;   // committed rows by primary key
        private long nextAutoIncrement;
        private readonly int autoIncrementColumn;
        public readonly RowKeyComparer KeyComparer;

        // one map per UNIQUE KEY: key text -> primary key of the owning row
        private readonly List<Dictionary<string, RowKey>> uniqueIndexes = new List<Dictionary<string, RowKey>>();
        /// <summary>
        /// Guards rows, the unique indexes and the counter; every access to them takes this lock.
        /// </summary>
        private readonly object sync = new object();

        internal Table(TableSchema schema)
        {
            Schema = schema;
            KeyComparer = new RowKeyComparer(schema);
            rows = new SortedDictionary<RowKey, object[]>(KeyComparer);
            foreach (int[] unique in schema.UniqueKeys)
                uniqueIndexes.Add(new Dictionary<string, RowKey>(StringComparer.Ordinal));
            autoIncrementColumn = schema.AutoIncrementColumn();
            nextAutoIncrement = schema.AutoIncrementStart;
        }

        public string Name { get { return Schema.Name; } }

        public int Count { get { lock (sync) return rows.Count; } }

        public long NextAutoIncrement { get { lock (sync) return nextAutoIncrement; } }
        /// <summary>
        /// Only ever raises the counter, so a lower value from replay or a dump cannot hand out an
        /// id already used.
        /// </summary>
        internal void SetNextAutoIncrement(long value) { lock (sync) nextAutoIncrement = Math.Max(nextAutoIncrement, value); }

        /// <summary>Raise the counter above any id already present. Done after a load.</summary>
        internal void ResetAutoIncrement()
        {
            if (autoIncrementColumn < 0) return;
            lock (sync)
                foreach (object[] row in rows.Values)
                {
                    object id = row[autoIncrementColumn];
                    // Non-long ids are skipped; for ids 5 and 9 with the counter at 3 the counter
                    // ends at 10.
                    if (id is long && (long)id >= nextAutoIncrement) nextAutoIncrement = (long)id + 1;
                }
        }

        /// <summary>
        /// Restart the counter at one past the highest id present; used by TRUNCATE, which MySQL
        /// implements as a table drop and re-create.
        /// </summary>
        internal void RestartAutoIncrement()
        {
            if (autoIncrementColumn < 0) return;
            lock (sync)
            {
                // Starting at zero means an empty table restarts at 1, not at the DDL's
                // AUTO_INCREMENT start.
                long highest = 0;
                foreach (object[] row in rows.Values)
                {
                    object id = row[autoIncrementColumn];
                    if (id is long && (long)id > highest) highest = (long)id;
                }
                nextAutoIncrement = highest + 1;
            }
        }

        internal long AllocateId()
        {
            // Post-increment: hands out the current value and advances, so an id is never handed
            // out twice even if its insert is rolled back.
            lock (sync) return nextAutoIncrement++;
        }

        /// <summary>Key text of a unique index for a row; null when any column of it is NULL.</summary>
        private string UniqueKey(int index, object[] row)
        {
            int[] key = Schema.UniqueKeys[index];
            string[] text = new string[key.Length];
            for (int c = 0; c < key.Length; c++)
            {
                object value = row[key[c]];
                // A NULL in any column exempts the row from this unique key, so several rows may
                // share NULLs there.
                if (value == null) return null;
                // Strings go through the collation key so values that compare equal under the
                // collation collide, while other values use invariant text.
                text[c] = value is string ? Collation.Key((string)value) : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return string.Join("\u0001", text);
        }

        // ------------------------------------------------------------------
        // loading and direct (non-transactional) maintenance

        internal void LoadRow(object[] row, Database db)
        {
            // an insert that leaves out the AUTO_INCREMENT id gets the next one, as in the dumped database
            if (autoIncrementColumn >= 0 && (row[autoIncrementColumn] == SqlDumpReader.Missing || row[autoIncrementColumn] == null))
                row[autoIncrementColumn] = nextAutoIncrement;
            // columns absent from the dump fall back to their literal or type default
            for (int c = 0; c < row.Length; c++)
                if (row[c] == SqlDumpReader.Missing) row[c] = DefaultValue(Schema.Columns[c]);
            // Goes through PutCommitted so indexes and the auto-increment counter follow loaded
            // rows.
            PutCommitted(row);
        }

        internal void PutCommitted(object[] row)
        {
            RowKey key = RowKey.Of(Schema, row);
            lock (sync)
            {
                object[] prior;
                // A replaced row's unique entries must be dropped first, or stale key text would
                // still point at this key.
                if (rows.TryGetValue(key, out prior)) RemoveFromIndexes(key, prior);
                rows[key] = row;   // the stored array is never mutated afterwards
                AddToIndexes(key, row);
                // Raises the counter past any explicit id so a later generated id cannot collide
                // with it.
                if (autoIncrementColumn >= 0)
                {
                    object id = row[autoIncrementColumn];
                    if (id is long && (long)id >= nextAutoIncrement) nextAutoIncrement = (long)id + 1;
                }
            }
        }

        internal void DeleteCommitted(RowKey key)
        {
            lock (sync)
            {
                object[] row;
                if (!rows.TryGetValue(key, out row)) return;
                RemoveFromIndexes(key, row);
                rows.Remove(key);
            }
        }

        private void AddToIndexes(RowKey key, object[] row)
        {
            for (int i = 0; i < uniqueIndexes.Count; i++)
            {
                string k = UniqueKey(i, row);
                if (k != null) uniqueIndexes[i][k] = key;
            }
        }

        private void RemoveFromIndexes(RowKey key, object[] row)
        {
            for (int i = 0; i < uniqueIndexes.Count; i++)
            {
                string k = UniqueKey(i, row);
                RowKey owner;
                // Removes the entry only if it still belongs to this row, so an entry a different
                // row took over is left alone.
                if (k != null && uniqueIndexes[i].TryGetValue(k, out owner) && owner.Equals(key))
                    uniqueIndexes[i].Remove(k);
            }
        }

        internal static object DefaultValue(ColumnSchema c)
        {
            // Evaluated on each call, so every defaulted row gets the time of its own insert.
            if (c.DefaultCurrentTimestamp) return Database.Now();
            if (c.HasDefault) return c.Default;
            if (c.Nullable) return null;
            switch (c.Kind)
            {
                case ColumnKind.Integer: return 0L;
                case ColumnKind.Float: return 0f;
                case ColumnKind.Double: return 0d;
                case ColumnKind.Enum: return c.Members.Length > 0 ? c.Members[0] : "";
                // A NOT NULL timestamp without a default takes the current time truncated to whole
                // seconds; other temporal kinds take 0.
                case ColumnKind.Temporal: return c.SqlType == "timestamp" ? (object)Transaction.WholeSeconds(Database.Now()) : (long)0;
                // A fresh Blob per call, so rows never share one default instance.
                case ColumnKind.Blob: return new Blob(Array.Empty<byte>());
                default: return "";
            }
        }

        // ------------------------------------------------------------------
        // reads

        /// <summary>The committed row under this key, or null.</summary>
        public object[] GetCommitted(RowKey key)
        {
            lock (sync)
            {
                object[] row;
                return rows.TryGetValue(key, out row) ? row : null;
            }
        }

        /// <summary>The row as the transaction sees it: its own write first, then committed.</summary>
        public object[] Get(RowKey key, Transaction tx)
        {
            object[] own;
            // A null write (deletion) still returns true from TryGetWrite, so a row this
            // transaction deleted reads as null here.
            if (tx != null && tx.TryGetWrite(this, key, out own)) return own;
            return GetCommitted(key);
        }

        /// <summary>
        /// Rows visible to the transaction, in primary key order, filtered by where.
        /// The returned arrays are the committed ones - callers must not modify them.
        /// </summary>
        public List<object[]> Select(Transaction tx, Func<object[], bool> where = null)
        {
            var result = new List<object[]>();
            // Null when the transaction never wrote this table; the scan then shows committed rows
            // only.
            Transaction.WriteSet ws = tx == null ? null : tx.WriteSetFor(this);

            lock (sync)
                foreach (KeyValuePair<RowKey, object[]> pair in rows)
                {
                    object[] row = pair.Value;
                    object[] own;
                    // The transaction's own write replaces the committed row; a null write hides
                    // it.
                    if (ws != null && ws.Rows.TryGetValue(pair.Key, out own)) row = own;   // null = deleted
                    if (row == null) continue;
                    if (where != null && !where(row)) continue;
                    result.Add(row);
                }

            // rows this transaction inserted have no committed row
            if (ws != null)
                foreach (KeyValuePair<RowKey, object[]> pair in ws.Rows)
                {
                    if (pair.Value == null) continue;
                    // Rows that also have a committed row were already handled in the scan above,
                    // so skipping them avoids listing them twice.
                    if (GetCommitted(pair.Key) != null) continue;
                    if (where != null && !where(pair.Value)) continue;
                    // Binary search by primary key keeps the merged list in key order; the insert
                    // position is the complement of a negative result.
                    int at = result.BinarySearch(pair.Value, new KeyOrder(Schema, KeyComparer));
                    result.Insert(at < 0 ? ~at : at, pair.Value);
                }

            return result;
        }

        private sealed class KeyOrder : IComparer<object[]>
        {
            private readonly TableSchema schema;
            private readonly RowKeyComparer keys;
            public KeyOrder(TableSchema schema, RowKeyComparer keys) { this.schema = schema; this.keys = keys; }
            public int Compare(object[] x, object[] y)
            {
                RowKey kx = RowKey.Of(schema, x), ky = RowKey.Of(schema, y);
                return keys.Compare(kx, ky);
            }
        }

        // ------------------------------------------------------------------
        // checkpointing

        /// <summary>A copy of the committed rows, for writing a snapshot without holding the lock.</summary>
        public List<object[]> SnapshotRows()
        {
            // Copies only the list; the row arrays are shared, which is sound because committed
            // arrays are never mutated.
            lock (sync) return new List<object[]>(rows.Values);
        }

        // ------------------------------------------------------------------
        // commit support

        /// <summary>Throws if the intended result would break a unique key. Caller holds the database lock.</summary>
        internal void CheckUnique(Transaction.WriteSet ws)
        {
            lock (sync)
            {
                for (int u = 0; u < uniqueIndexes.Count; u++)
                {
                    // keys this transaction takes, checked against other new rows and against committed ones
                    var taken = new Dictionary<string, RowKey>(StringComparer.Ordinal);
                    foreach (KeyValuePair<RowKey, object[]> pair in ws.Rows)
                    {
                        if (pair.Value == null) continue;
                        string key = UniqueKey(u, pair.Value);
                        if (key == null) continue;

                        RowKey other;
                        if (taken.TryGetValue(key, out other) && !other.Equals(pair.Key)) throw Duplicate(u, pair.Value);
                        taken[key] = pair.Key;

                        // No committed holder, or the holder is this same row, means no conflict
                        // with committed state.
                        if (!uniqueIndexes[u].TryGetValue(key, out other) || other.Equals(pair.Key)) continue;
                        // the committed holder may itself be moving to another key
                        object[] holder;
                        // A holder the transaction does not touch keeps its key, so the new row
                        // collides.
                        if (!ws.Rows.TryGetValue(other, out holder))
                            throw Duplicate(u, pair.Value);      // holder not touched by this transaction
                        // A holder this transaction deletes (null) or moves to a different key
                        // text frees the key; one that keeps it collides.
                        if (holder != null && UniqueKey(u, holder) == key) throw Duplicate(u, pair.Value);
                    }
                }
            }
        }

        private StoreException Duplicate(int index, object[] row)
        {
            int[] key = Schema.UniqueKeys[index];
            string[] parts = new string[key.Length];
            for (int c = 0; c < key.Length; c++)
                parts[c] = Convert.ToString(row[key[c]], CultureInfo.InvariantCulture);
            // The message names only the first column of the key, mirroring MySQL's wording.
            return new StoreException("Duplicate entry '" + string.Join("-", parts) + "' for key '" + Schema.Columns[key[0]].Name + "'");
        }

        /// <summary>
        /// Recompute each delta against the current committed row, so that two transactions adding to
        /// the same counter both take effect instead of the later overwriting the earlier.
        /// </summary>
        internal void Merge(Transaction.WriteSet ws)
        {
            foreach (KeyValuePair<RowKey, Transaction.Patch> pair in ws.Patches)
            {
                // Run under the database lock at commit, so the committed row read here is the one
                // the merged result replaces.
                object[] committed = GetCommitted(pair.Key);
                if (committed == null)
                    throw new StoreException("Row " + pair.Key + " of " + Name + " was deleted by another transaction");

                object[] row = committed;
                Transaction.Patch patch = pair.Value;
                var merged = (object[])row.Clone();
                bool any = false;
                for (int c = 0; c < merged.Length; c++)
                {
                    if (!patch.Changed[c]) continue;
                    any = true;
                    ColumnSchema column = Schema.Columns[c];
                    if (patch.Balance[c])
                    {
                        // apply the change in this transaction to whatever the committed row holds now
                        long wanted = (long)patch.Values[c];
                        // Delta merge: committed 100, seen 40, wanted 30 gives 100 + (30 - 40) =
                        // 90.
                        long result = (long)row[c] + (wanted - (long)patch.Expected[c]);
                        // Only a requested non-negative value is held to the floor; a caller that
                        // asked for a negative balance may get one.
                        if (result < 0 && wanted >= 0)
                            throw new StoreException("Column '" + column.Name + "' of " + Name + " row " + pair.Key + " would fall below 0");
                        merged[c] = result;
                    }
                    else if (column.OnUpdateCurrentTimestamp || object.Equals(row[c], patch.Expected[c]) || object.Equals(row[c], patch.Values[c]))
                        merged[c] = patch.Values[c];
                    else
                        throw new StoreException("Column '" + column.Name + "' of " + Name + " row " + pair.Key + " was changed by another transaction");
                }
                // A patch with nothing left to change drops the row from the write set, so the
                // commit leaves it untouched.
                if (any) ws.Rows[pair.Key] = merged;
                else ws.Rows.Remove(pair.Key);
            }
        }

        internal void CollectChanges(Transaction.WriteSet ws, List<RowChange> changes)
        {
            foreach (KeyValuePair<RowKey, object[]> pair in ws.Rows)
            {
                // A write keyed by an old primary key whose row carries a different one would be
                // applied under the wrong key, so it is rejected.
                if (pair.Value != null && !pair.Key.Equals(RowKey.Of(Schema, pair.Value)))
                    throw new StoreException("Primary key of " + Name + " changed inside a write");
                changes.Add(new RowChange(this, pair.Key, pair.Value));
            }
        }

        internal void Apply(RowChange change)
        {
            // A null row marks a deletion.
            if (change.IsDelete) DeleteCommitted(change.Key);
            else PutCommitted(change.Row);
        }
    }
}
