/*
 * Logs which network each profile logs in from, storing a marker in place of the address. Record
 * returns null and stores nothing when there is no marker, the endpoint is not an IP endpoint, or
 * the table is missing. Otherwise it marks the address and passes the marker and the clock's time
 * to the store. LoginNetworkStore keeps one row per profile and marker. The first login inserts it
 * with a count of 1, and later logins update last_seen and increment the count.
 */
using System;
using System.Net;
using CallersBane.Server.Store;

namespace CallersBane.Server.Balance
{
    /// <summary>Records which network each login came from.</summary>
    public sealed class LoginNetworkLog
    {
        private readonly NetworkMarker marker;
        private readonly ILoginNetworkStore store;
        private readonly Func<long> clock;

        public LoginNetworkLog(NetworkMarker marker, ILoginNetworkStore store, Func<long> clock)
        {
            // A null marker is accepted and turns Record into a no-op.
            this.marker = marker;
            this.store = store ?? throw new ArgumentNullException("store");
            this.clock = clock ?? throw new ArgumentNullException("clock");
        }

        /// <returns>The marker recorded, or null when nothing was recorded.</returns>
        public string Record(int profileId, EndPoint remote)
        {
            IPEndPoint endPoint;
            if (marker == null || (endPoint = remote as IPEndPoint) == null || !store.Available) return null;

            string marked = marker.Mark(endPoint.Address);
            store.Record(profileId, marked, clock());
            return marked;
        }
    }

    /// <summary>
    /// The login_networks table, kept in the same store as everything else.
    /// </summary>
    public sealed class LoginNetworkStore : ILoginNetworkStore
    {
        internal const string Table = "login_networks";

        public bool Available
        {
            get
            {
                Database db = javax.persistence.Persistence.Database;
                return db != null && db.HasTable(Table);
            }
        }

        public void Record(int profileId, string networkMarker, long at)
        {
            if (!Available) throw new InvalidOperationException("The store has no login_networks table");

            Table t = javax.persistence.Persistence.Database.Table(Table);
            TableSchema schema = t.Schema;
            Transaction tx = platform.model.entity.Dao.EntityManager().StoreTransaction;

            // The key values are given as profile id, then marker, and must follow the table's key
            // column order.
            RowKey key = new RowKey(new object[] { (long)profileId, networkMarker });
            object[] existing = t.Get(key, tx);
            if (existing == null)
            {
                object[] row = new object[schema.Columns.Count];
                row[schema.ColumnIndex("profile_id")] = (long)profileId;
                row[schema.ColumnIndex("network_hash")] = networkMarker;
                row[schema.ColumnIndex("first_seen")] = at;
                row[schema.ColumnIndex("last_seen")] = at;
                row[schema.ColumnIndex("logins")] = 1L;
                tx.Insert(t, row, null);
                return;
            }

            // The copy keeps first_seen and other columns as stored, changing only last_seen and
            // logins; a stored count of 4 becomes 5.
            object[] updated = (object[])existing.Clone();
            updated[schema.ColumnIndex("last_seen")] = at;
            updated[schema.ColumnIndex("logins")] =
                Convert.ToInt64(existing[schema.ColumnIndex("logins")],
                    System.Globalization.CultureInfo.InvariantCulture) + 1L;
            tx.Update(t, key, updated, null, null, null);
        }
    }
}
