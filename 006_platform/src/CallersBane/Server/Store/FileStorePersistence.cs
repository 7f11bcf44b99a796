using System;
using System.Collections.Generic;
using System.IO;

namespace CallersBane.Server.Store
{
    /// <summary>
    /// The in-memory database made durable by its own files: a snapshot written at every checkpoint,
    /// and a journal of the transactions committed since it. Startup loads the snapshot, replays the
    /// journal, then checkpoints when the journal has grown too large. A transaction is appended to
    /// the journal before its commit returns.
    /// </summary>
    public sealed class FileStorePersistence : IStorePersistence, IDisposable
    {
        private readonly DatabaseOptions options;
        private readonly Func<string, FileMode, Stream> openJournal;
        private Journal journal;

        public FileStorePersistence(DatabaseOptions options)
            : this(options, null)
        {
        }

        public FileStorePersistence(DatabaseOptions options, Func<string, FileMode, Stream> openJournal)
        {
            this.options = options;
            this.openJournal = openJournal;
        }

        private string SnapshotPath { get { return Path.Combine(options.DataDir, "store.snapshot"); } }
        private string JournalPath { get { return Path.Combine(options.DataDir, "store.journal"); } }

        public bool Load(Database db)
        {
            if (!File.Exists(SnapshotPath)) return false;
            StoreFiles.ReadSnapshot(db, SnapshotPath);
            // The journal is replayed on top of the snapshot, so the snapshot must be read first.
            OpenJournal(db, "snapshot");
            // a journal that grew past the checkpoint threshold is folded in now, as at a normal save
            if (journal.Length > options.CheckpointJournalBytes) Checkpoint(db);
            return true;
        }

        public void Initialize(Database db)
        {
            OpenJournal(db, "dump " + options.DumpPath);
            // The freshly loaded dump is written as a snapshot at once; until then only the dump
            // holds the data.
            Checkpoint(db);
        }

        private void OpenJournal(Database db, string source)
        {
            Directory.CreateDirectory(options.DataDir);
            int replayed = StoreFiles.Replay(db, JournalPath);
            journal = new Journal(JournalPath, options.FsyncCommits, openJournal);
            Database.Log("files in " + options.DataDir + " (" + source + ", " + replayed + " journal transactions replayed)");
        }

        public void AddTables(Database db, IReadOnlyList<Table> tables)
        {
            // A snapshot is taken so the new tables' layouts are stored before any journal entry
            // refers to them.
            Checkpoint(db);
        }

        public void Commit(long sequence, IReadOnlyList<RowChange> changes)
        {
            journal.Append(sequence, changes);
        }

        public bool CheckpointDue { get { return journal != null && journal.Length > options.CheckpointJournalBytes; } }

        public void Checkpoint(Database db)
        {
            Directory.CreateDirectory(options.DataDir);
            // The journal is truncated only after the snapshot is written, so a failure between
            // them leaves the journal and snapshot holding the same commits, which replay applies
            // again.
            StoreFiles.WriteSnapshot(db, SnapshotPath);
            journal?.Truncate();
        }

        public void Dispose()
        {
            journal?.Dispose();
            journal = null;
        }
    }
}
