/*
 * Declares the store's column kinds and its persistence contract. A database can be loaded or
 * initialized, tables can be added, and numbered batches of row changes can be committed. A
 * checkpoint is taken when CheckpointDue reports one.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Server.Store
{
    public enum ColumnKind
    {
        Integer = 0,
        Float = 1,
        Double = 2,
        Text = 3,
        Enum = 4,
        Set = 5,
        Temporal = 6,
        Blob = 7
    }

    public interface IStorePersistence : IDisposable
    {
        bool Load(Database db);
        void Initialize(Database db);
        void AddTables(Database db, IReadOnlyList<Table> tables);
        void Commit(long sequence, IReadOnlyList<RowChange> changes);
        bool CheckpointDue { get; }
        void Checkpoint(Database db);
    }
}
