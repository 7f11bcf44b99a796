/*
 * Stores each campaign road as one row of the campaign_roads table. The row holds the whole road
 * serialized by RoadCodec, plus plain columns used for lookups. A road counts as open while its
 * closed_at is null. FindOpen and LastClosed both filter by profile and take the row with the
 * highest id. When the table is missing, reads return null or an empty record, while writes throw.
 * Insert, Update and Close go through the entity manager's store transaction, and Commit is a
 * separate call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CallersBane.Server.Store;
using javax.persistence;
using platform.model.entity;

namespace CallersBane.Server.Campaign {
/** The store behind a server's campaign_roads table; without that table the campaign stays off. */
public sealed class CampaignStore : ICampaignStore {
    private const string RoadsTable = "campaign_roads";

    public bool Available => Persistence.Database is Database db && db.HasTable(RoadsTable);

    public Road FindOpen(int profileId) {
        if (!Available) {
            return null;
        }
        TableSchema schema = Table().Schema;
        int pid = schema.ColumnIndex("profile_id");
        int closed = schema.ColumnIndex("closed_at");
        int id = schema.ColumnIndex("id");
        // profile_id is compared against a long, because Equals between a boxed int and a boxed
        // long is false. If several open rows exist for one player, the newest id is returned.
        object[] row = Em.SelectRows(RoadsTable, r => Equals(r[pid], (long)profileId) && r[closed] == null)
            .OrderByDescending(r => (long)r[id])
            .FirstOrDefault();
        return row == null ? null : Read(schema, row);
    }

    public Road LastClosed(int profileId) {
        if (!Available) {
            return null;
        }
        TableSchema schema = Table().Schema;
        int pid = schema.ColumnIndex("profile_id");
        int closed = schema.ColumnIndex("closed_at");
        int id = schema.ColumnIndex("id");
        object[] row = Em.SelectRows(RoadsTable, r => Equals(r[pid], (long)profileId) && r[closed] != null)
            .OrderByDescending(r => (long)r[id])
            .FirstOrDefault();
        return row == null ? null : Read(schema, row);
    }

    public Road Find(long roadId) {
        if (!Available) {
            return null;
        }
        Table t = Table();
        object[] row = ById(t, roadId);
        return row == null ? null : Read(t.Schema, row);
    }

    public void Insert(Road road) {
        if (road == null) {
            throw new ArgumentNullException(nameof(road));
        }
        Table t = Writable();
        // The row goes in with a null id, and the id read back from the inserted row is set on the
        // road, so later Update and Close calls can find it.
        object[] row = Em.StoreTransaction.Insert(t, Row(t.Schema, road, id: null, closedAt: null), null);
        road.Id = (long)row[t.Schema.ColumnIndex("id")];
    }

    public void Update(Road road) {
        if (road == null) {
            throw new ArgumentNullException(nameof(road));
        }
        Table t = Writable();
        // Every column is rewritten from the road except closed_at, which is carried over from the
        // stored row, so updating a closed road keeps it closed; a missing row yields null.
        long? closed = (long?)ById(t, road.Id)?[t.Schema.ColumnIndex("closed_at")];
        object[] row = Row(t.Schema, road, road.Id, closed);
        Em.StoreTransaction.Update(t, RowKey.Of(t.Schema, row), row, null, null, null);
    }

    public void Close(long roadId, long now) {
        Table t = Writable();
        object[] old = ById(t, roadId);
        // Closing an id with no row does nothing.
        if (old == null) {
            return;
        }
        object[] row = (object[])old.Clone();
        row[t.Schema.ColumnIndex("closed_at")] = now;
        Em.StoreTransaction.Update(t, RowKey.Of(t.Schema, row), row, null, null, null);
    }

    public CampaignRecord Record(int profileId) {
        if (!Available) {
            return new CampaignRecord(0, 0);
        }
        TableSchema schema = Table().Schema;
        int pid = schema.ColumnIndex("profile_id");
        int state = schema.ColumnIndex("state");
        List<object[]> rows = Em.SelectRows(RoadsTable, r => Equals(r[pid], (long)profileId));
        // Every row of the player, open or closed, counts as a road; fulfilled counts rows whose
        // state is WON, so three rows with one WON give (3, 1).
        return new CampaignRecord(rows.Count, rows.Count(r => (string)r[state] == RoadStatus.WON.ToString()));
    }

    public void Commit() => Dao.Commit();

    private static EntityManager Em => Dao.EntityManager();

    private static Table Table() => Persistence.Database.Table(RoadsTable);

    private Table Writable() {
        // Reads tolerate a missing table, but writes do not.
        return Available ? Table() : throw new InvalidOperationException("The store has no campaign_roads table");
    }

    private static object[] ById(Table t, long roadId) {
        return t.Get(new RowKey(new object[] { roadId }), Em.StoreTransaction);
    }

    private static object[] Row(TableSchema s, Road road, long? id, long? closedAt) {
        var row = new object[s.Columns.Count];
        row[s.ColumnIndex("id")] = id;
        row[s.ColumnIndex("profile_id")] = (long)road.ProfileId;
        row[s.ColumnIndex("patron")] = road.Patron;
        row[s.ColumnIndex("state")] = road.Status.ToString();
        row[s.ColumnIndex("road")] = RoadCodec.Write(road);
        row[s.ColumnIndex("started_at")] = road.StartedAt;
        row[s.ColumnIndex("ended_at")] = road.EndedAt;
        row[s.ColumnIndex("closed_at")] = closedAt;
        return row;
    }

    private static Road Read(TableSchema s, object[] row) {
        // Only the serialized road column and the id rebuild a road; the other columns exist for
        // filtering and counting.
        return RoadCodec.Read((string)row[s.ColumnIndex("road")], (long)row[s.ColumnIndex("id")]);
    }
}
}
