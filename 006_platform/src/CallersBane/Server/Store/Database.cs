using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace CallersBane.Server.Store
{
    /** <summary>The store's failures.</summary> */
    public class StoreException : Exception
    {
        public StoreException(string message) : base(message) { }
        public StoreException(string message, Exception innerException) : base(message, innerException) { }
    }

    /** <summary>The database's start-up parameters.</summary> */
    public sealed class DatabaseOptions
    {
        /** <summary>Whether each commit is flushed to disk.</summary> */
        public bool FsyncCommits;

        /** <summary>Whether the store keeps nothing on disk.</summary> */
        public bool InMemory;

        /** <summary>Where the blobs go; the data folder when not set.</summary> */
        public string BlobDir;

        /** <summary>Where the journal and snapshots go.</summary> */
        public string DataDir = "data/db";

        /** <summary>The dump the store is built from, folder or file.</summary> */
        public string DumpPath = "data/seed";

        /**
         * <summary>
         * Application fixture files loaded after the base seed when the store is built fresh. Unlike
         * DumpPath, this is an array so server code can seed fixed conditions for tests or small
         * presentations without copying a full seed directory.
         * </summary>
         */
        public string[] FixturePaths = Array.Empty<string>();

        /** <summary>The time zone the dump's timestamps are read in.</summary> */
        public TimeZoneInfo Zone = TimeZoneInfo.Local;

        /** <summary>The journal size at which a commit folds the journal into a snapshot.</summary> */
        public long CheckpointJournalBytes = 16 * 1024 * 1024;

        /** <summary>Whether opening the store restarts each table's auto-increment counter.</summary> */
        public bool RestartAutoIncrementCounters = true;

        /**
         * <summary>
         * The tables whose dump rows are SEED DEFAULTS rather than data: when the store holds
         * persisted writes, dump rows it lacks are inserted and rows that differ are updated.
         * </summary>
         */
        public string[] SeedRowTables =
        {
            "achievement_types", "ai_chat_groups", "ai_chat_rules"
        };
    }

    /** <summary>The database: the dump's tables and rows, the commit log and the snapshots.</summary> */
    public sealed class Database : IDisposable
    {
        private readonly DatabaseOptions options;
        private IStorePersistence persistence;
        private long commitSeq;
        private bool closed;

        private readonly Dictionary<string, Table> tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
        public IReadOnlyList<Table> Tables => tableOrder;
        private readonly List<Table> tableOrder = new List<Table>();
        private readonly object commitLock = new object();

        public DatabaseOptions Options => options;
        public TimeZoneInfo Zone => options.Zone;
        internal string BlobDir => options.BlobDir ?? options.DataDir;

        private Database(DatabaseOptions options, IStorePersistence persistence)
        {
            this.options = options;
            this.persistence = persistence;
        }

        /**
         * <summary>Opens the store: from its persisted files, else built from the dump and the
         * fixtures.</summary>
         */
        public static Database Open(DatabaseOptions options)
        {
            // An in-memory store has no persistence, so it is always built afresh from the dump
            // and fixtures.
            return Open(options, options.InMemory ? null : (IStorePersistence)new FileStorePersistence(options));
        }

        public static Database Open(DatabaseOptions options, IStorePersistence persistence)
        {
            Database db = new Database(options, persistence);
            Stopwatch clock = Stopwatch.StartNew();
            // A store whose persisted files load skips the dump and fixtures entirely; fixtures
            // load only on a fresh build.
            bool loaded = persistence != null && persistence.Load(db);
            if (!loaded)
            {
                db.LoadDump(options.DumpPath);
                foreach (string fixturePath in options.FixturePaths ?? Array.Empty<string>())
                    db.LoadDump(fixturePath);
                // Initialize runs after every dump and fixture is loaded, so the first persisted
                // state holds them all.
                if (persistence != null) persistence.Initialize(db);
            }
            else
            {
                // A persisted store still takes the dump's new tables and the seed-row tables' rows.
                SeedRead seedUpdate = db.ReadSeed(options.DumpPath, options.SeedRowTables ?? Array.Empty<string>());
                // New tables are added and persisted before SyncRows runs, since the seed rows
                // write through the commit path to existing tables.
                IReadOnlyList<Table> added = db.AddTables(seedUpdate);
                if (added.Count > 0) persistence.AddTables(db, added);
                db.SyncRows(seedUpdate);
            }
            if (persistence != null)
                Log("store opened in " + clock.ElapsedMilliseconds + " ms ("
                    + (loaded ? "persisted data" : "dump " + options.DumpPath) + ")");
            if (options.RestartAutoIncrementCounters)
                foreach (Table table in db.tableOrder) table.RestartAutoIncrement();
            return db;
        }

        public static long Now() => java.lang.JavaSystem.CurrentTimeMillis();

        internal static void Log(string message)
        {
            Console.Error.WriteLine("[store] " + message);
        }

        // ---------------- loading the dump ----------------

        /** <summary>Load a dump's tables and rows into the store.</summary> */
        public void LoadDump(string dumpPath)
        {
            // A seed folder supplies the database file and its blobs; a plain path is read as the
            // dump itself.
            SeedFolder seed = SeedFolder.IsSeedFolder(dumpPath) ? new SeedFolder(dumpPath) : null;

            // The tables the store already has, so the reader knows their columns.
            List<TableSchema> loadedSchemas = new List<TableSchema>();
            // The known schemas let the reader take rows for tables a fixture does not declare
            // again.
            foreach (Table table in tableOrder) loadedSchemas.Add(table.Schema);
            SqlDumpReader reader = new SqlDumpReader(seed?.DatabasePath ?? dumpPath, options.Zone, loadedSchemas);
            reader.Read((schema, row) =>
            {
                seed?.AttachBlob(schema, row);
                // Dump rows go straight into the table, not through a transaction, so they are
                // never journalled.
                GetOrAddTable(schema).LoadRow(row, this);
            });
            // This is checked after every row is read, so a blob no row took fails the load.
            seed?.CheckEveryBlobAttached();
            // A table with no rows keeps its dump header too.
            foreach (TableSchema schema in reader.Tables) GetOrAddTable(schema);
            // Counters are reset for every table after each dump, so fixture rows move them past
            // their ids as well.
            foreach (Table table in tableOrder) table.ResetAutoIncrement();
        }

        // ---------------- updating the loaded store from the dump ----------------

        /** <summary>Add the tables present in the dump but not in the store, with their rows.</summary> */
        public IReadOnlyList<Table> AddMissingTables(string dumpPath)
        {
            IReadOnlyList<Table> added = AddTables(ReadSeed(dumpPath, Array.Empty<string>()));
            // Under the commit lock, as Checkpoint is, so no commit's journal entry is cut off by
            // the snapshot it missed.
            lock (commitLock) if (added.Count > 0 && persistence != null) persistence.AddTables(this, added);
            return added;
        }

        /**
         * <summary>Bring the named tables' rows in line with the dump: rows the store lacks are
         * inserted, rows that differ are updated.</summary>
         *
         * <para>Returns how many rows were added or changed: a zero-change call rolls back instead of
         * committing, so restarting over an unchanged dump never grows the commit log.</para>
         */
        public int SyncSeedRows(string dumpPath, IReadOnlyCollection<string> tableNames)
        {
            return SyncRows(ReadSeed(dumpPath, tableNames)); // only the named rows: nothing read for the rest
        }

        /** <summary>The dump's new tables and its seed rows, as read for the two methods above.</summary> */
        private sealed class SeedRead
        {
            public string DumpPath;
            public SeedFolder Seed;
            public readonly List<TableSchema> NewTables = new List<TableSchema>();
            public readonly Dictionary<string, List<object[]>> NewTableRows = new Dictionary<string, List<object[]>>(StringComparer.OrdinalIgnoreCase);
            public readonly List<KeyValuePair<TableSchema, object[]>> SeedRows = new List<KeyValuePair<TableSchema, object[]>>();
        }

        private SeedRead ReadSeed(string dumpPath, IReadOnlyCollection<string> seedRowTables)
        {
            SeedRead read = new SeedRead { DumpPath = dumpPath };
            // A missing dump is logged, not thrown, so a persisted store still opens without its
            // seed.
            if (string.IsNullOrEmpty(dumpPath) || (!Directory.Exists(dumpPath) && !File.Exists(dumpPath)))
            {
                Log("no dump at " + dumpPath + ", so no new tables or seed rows were looked for");
                return read;
            }
            HashSet<string> wanted = new HashSet<string>(seedRowTables, StringComparer.OrdinalIgnoreCase);
            read.Seed = SeedFolder.IsSeedFolder(dumpPath) ? new SeedFolder(dumpPath) : null;
            SqlDumpReader reader = new SqlDumpReader(read.Seed?.DatabasePath ?? dumpPath, options.Zone);
            reader.Read((schema, row) =>
            {
                // Rows for tables the store lacks are held back for AddTables; rows for known
                // tables are taken only for the wanted seed tables.
                if (!HasTable(schema.Name))
                {
                    read.Seed?.AttachBlob(schema, row);
                    List<object[]> rows;
                    if (!read.NewTableRows.TryGetValue(schema.Name, out rows)) read.NewTableRows[schema.Name] = rows = new List<object[]>();
                    rows.Add(row);
                }
                else read.SeedRows.Add(new KeyValuePair<TableSchema, object[]>(schema, row));
            }, name => !HasTable(name) || wanted.Contains(name));
            foreach (TableSchema schema in reader.Tables)
                if (!HasTable(schema.Name)) read.NewTables.Add(schema);
            return read;
        }

        private IReadOnlyList<Table> AddTables(SeedRead read)
        {
            List<Table> added = new List<Table>();
            foreach (TableSchema schema in read.NewTables)
            {
                Table table = GetOrAddTable(schema);
                List<object[]> rows;
                if (read.NewTableRows.TryGetValue(schema.Name, out rows))
                    foreach (object[] row in rows) table.LoadRow(row, this);
                table.ResetAutoIncrement();
                added.Add(table);
            }
            if (added.Count > 0)
            {
                string[] names = new string[added.Count];
                for (int i = 0; i < added.Count; i++) names[i] = added[i].Name;
                Log("added " + added.Count + " table(s) from " + read.DumpPath + " that the store lacked: " + string.Join(", ", names));
            }
            return added;
        }

        /**
         * <summary>Apply the dump's rows the store still lacks and update rows that differ, in one
         * commit.</summary>
         */
        private int SyncRows(SeedRead read)
        {
            // With no seed rows no transaction is started at all.
            if (read.SeedRows.Count == 0) return 0;
            Transaction tx = Begin();
            SortedSet<string> changedTables = new SortedSet<string>(StringComparer.Ordinal);
            int added = 0, updated = 0;
            try
            {
                foreach (KeyValuePair<TableSchema, object[]> seedRow in read.SeedRows)
                {
                    Table table = this.Table(seedRow.Key.Name);
                    // The dump's columns are matched by NAME: a column the dump lacks gets its default.
                    object[] row = MatchColumns(table.Schema, seedRow.Key, seedRow.Value, out bool[] assigned);
                    RowKey key = RowKey.Of(table.Schema, row);
                    // Only the committed row counts, so a row written but not yet committed is not
                    // compared.
                    object[] had = table.GetCommitted(key);
                    if (had == null)
                    {
                        // Blobs are attached only to rows being inserted; existing rows keep their
                        // stored blobs.
                        read.Seed?.AttachBlob(table.Schema, row);
                        tx.Insert(table, row, assigned);
                        added++;
                    }
                    else
                    {
                        // Blob columns keep the committed row's values.
                        for (int i = 0; i < table.Schema.Columns.Count; i++)
                            if (table.Schema.Columns[i].Kind == ColumnKind.Blob) assigned[i] = false;
                        // A row the dump leaves unchanged comes back as the same object, which is
                        // neither counted nor named as changed.
                        if (tx.Update(table, key, row, assigned) == had) continue;
                        updated++;
                    }
                    changedTables.Add(table.Name);
                }
            }
            catch { tx.Rollback(); throw; }
            // Rolling back an unchanged sync keeps the journal from growing on every restart.
            if (added + updated == 0) { tx.Rollback(); return 0; }
            tx.Commit();
            Log("seed rows from " + read.DumpPath + ": " + added + " added, " + updated + " updated, in " + string.Join(", ", changedTables));
            return added + updated;
        }

        /** <summary>The dump's columns matched to the store's by name, the rest the store's defaults.</summary> */
        private static object[] MatchColumns(TableSchema store, TableSchema dump, object[] row, out bool[] assigned)
        {
            object[] matched = new object[store.Columns.Count];
            assigned = new bool[matched.Length];
            for (int i = 0; i < matched.Length; i++)
            {
                ColumnSchema column = store.Columns[i];
                int seed = dump.ColumnIndex(column.Name);
                // A column the dump names but leaves Missing counts as unassigned, just like one
                // the dump lacks.
                assigned[i] = seed >= 0 && !ReferenceEquals(row[seed], SqlDumpReader.Missing);
                matched[i] = assigned[i] ? row[seed] : Server.Store.Table.DefaultValue(column);
            }
            return matched;
        }

        /** <summary>The table for the schema, created if the store lacks it.</summary> */
        internal Table GetOrAddTable(TableSchema schema)
        {
            if (tables.TryGetValue(schema.Name, out Table table)) return table;
            table = new Table(schema);
            tables[schema.Name] = table;
            tableOrder.Add(table);
            return table;
        }

        public Table Table(string name)
        {
            // Names are matched ignoring case, as the dictionary's comparer sets.
            if (!tables.TryGetValue(name, out Table table)) throw new StoreException("Table 'scrolls." + name + "' doesn't exist");
            return table;
        }

        public bool HasTable(string name)
        {
            return tables.ContainsKey(name);
        }

        /** <summary>A transaction on this database.</summary> */
        public Transaction Begin()
        {
            return new Transaction(this);
        }

        /** <summary>Make the transaction's changes real: log them, then apply them.</summary> */
        internal void Commit(Transaction tx)
        {
            // An empty transaction takes no commit number and writes nothing to the journal.
            if (tx.IsEmpty) return;
            lock (commitLock)
            {
                if (closed) throw new StoreException("The store is closed: the server is stopping");
                foreach (KeyValuePair<Server.Store.Table, Transaction.WriteSet> w in tx.Writes)
                    w.Key.Merge(w.Value);
                foreach (KeyValuePair<Server.Store.Table, Transaction.WriteSet> w in tx.Writes)
                    w.Key.CheckUnique(w.Value);
                // The commit's row changes, logged before they are applied.
                List<RowChange> changes = new List<RowChange>();
                foreach (KeyValuePair<Server.Store.Table, Transaction.WriteSet> w in tx.Writes)
                    w.Key.CollectChanges(w.Value, changes);
                // The journal is written before the changes are applied, so a crash in between
                // replays them rather than losing them.
                if (persistence != null && changes.Count > 0) persistence.Commit(commitSeq + 1, changes);
                // The sequence moves on even when nothing was logged, which keeps numbers in
                // commit order.
                commitSeq++;
                // A commit with no row changes still takes a sequence number but writes no journal
                // entry.
                foreach (RowChange change in changes) change.Table.Apply(change);
                // A failed checkpoint loses nothing: the journal still holds every commit.
                if (persistence != null && persistence.CheckpointDue)
                    try { Checkpoint(); }
                    catch (IOException error)
                    {
                        Log("checkpoint failed, the journal keeps every commit: " + error.Message);
                    }
            }
        }

        // ---------------- seed building and updates ----------------

        /**
         * <summary>Write the committed state as a dump folder, under the commit lock so no commit
         * lands halfway through.</summary>
         */
        public void WriteSeed(string dir)
        {
            // WriteSeed shares the commit lock, so the dump is one consistent state.
            lock (commitLock) StoreFiles.WriteSeed(this, dir);
        }

        /** <summary>Cover the logged commits with a committed snapshot so the replay from here on stays short.</summary> */
        public void Checkpoint()
        {
            lock (commitLock)
            {
                // Taken inside the lock so that Dispose, which clears persistence under the same
                // lock, cannot run in the middle.
                IStorePersistence current = persistence;
                if (current == null) return;
                current.Checkpoint(this);
            }
        }

        /** <summary>Close the store: take a last checkpoint and release the persistence.</summary> */
        public void Dispose()
        {
            lock (commitLock)
            {
                // Closed is set first, so a commit waiting on the lock fails instead of writing
                // after the last checkpoint.
                closed = true;
                if (persistence != null)
                {
                    // A last checkpoint before release means the next open replays nothing.
                    persistence.Checkpoint(this); persistence.Dispose(); persistence = null;
                }
            }
        }
    }
}
