/*
 * Maps tournament records to and from rows of four tables in the embedded store, naming each
 * column through the table schema's ColumnIndex. Reads go through Em.SelectRows, and writes are
 * staged in Em.StoreTransaction until Commit hands them to Dao.Commit. Whole-number fields are
 * stored as long and narrowed back to int on read. Card lists are stored as text through
 * CardSnapshot. When the tables are missing, every read returns null, false or an empty list, and
 * every write throws from Writable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using javax.persistence;
using platform.model.entity;
using CallersBane.Server.Store;

namespace CallersBane.Server.Tournament
{
    /**
     * <summary>The tournament tables in the embedded store:</summary>
     * <list type="bullet">
     * <item><c>tournaments</c>: one announcement.</item>
     * <item><c>tournament_entrants</c>: one signup, keyed by tournament and profile, with its deck,
     * sideboard, place, series score and prize.</item>
     * <item><c>tournament_games</c>: the games a tournament played and who won.</item>
     * <item><c>tournament_profiles</c>: a profile's own tournament settings.</item>
     * </list>
     *
     * <para>A store whose seed predates the tournament lacks these tables: reads then find nothing,
     * and every write is guarded by <see cref="Available"/>.</para>
     */
    public sealed class TournamentStore : ITournamentStore
    {
        /// <summary>
        /// Available is true only when all four of these tables exist in the store.
        /// </summary>
        const string TournamentsTable = "tournaments";
        const string EntrantsTable = "tournament_entrants";
        const string GamesTable = "tournament_games";
        const string ProfilesTable = "tournament_profiles";

        /** <summary>Write out the pending changes at once.</summary> */
        public void Commit()
        {
            // The inserts, updates and deletes below are only staged in Em.StoreTransaction; this
            // call passes them on to Dao.Commit.
            Dao.Commit();
        }

        // ===== tournaments =====

        public bool Available
        {
            get
            {
                // A null database counts as unavailable instead of throwing, so the guarded reads
                // fall back to their empty results.
                Database db = Persistence.Database;
                return db != null
                    && db.HasTable(TournamentsTable) && db.HasTable(EntrantsTable)
                    && db.HasTable(GamesTable) && db.HasTable(ProfilesTable);
            }
        }

        /**
         * <summary>The announcement still awaiting play: still taking signups, checking in, or
         * playing.</summary>
         */
        public TournamentRecord FindOpen()
        {
            // The newest (highest id) of the tournaments still in flight.
            return Latest(t => t.Phase == TournamentPhase.SIGNUP || t.Phase == TournamentPhase.CHECKIN || t.Phase == TournamentPhase.RUNNING);
        }

        /** <summary>The most recently ended one.</summary> */
        public TournamentRecord FindLastClosed()
        {
            return Latest(t => t.Phase == TournamentPhase.FINISHED || t.Phase == TournamentPhase.CANCELLED);
        }

        /** <summary>The tournament itself, whatever its phase.</summary> */
        public TournamentRecord Find(long id)
        {
            if (!Available) return null;
            // Equals compares boxed values, so a row matches only when its id cell holds a long
            // equal to id; the first match is used.
            List<object[]> rows = Em.SelectRows(TournamentsTable, r => Equals(r[Column(TournamentsTable, "id")], id));
            return rows.Count == 0 ? null : ReadTournament(Table(TournamentsTable).Schema, rows[0]);
        }

        public long Insert(TournamentRecord tournament)
        {
            Table t = Writable(TournamentsTable);
            // A null id leaves the id for the store to assign; it is then read back from the row
            // that Insert returns and copied onto the record.
            object[] row = TournamentRow(t.Schema, tournament, null);
            object[] inserted = Em.StoreTransaction.Insert(t, row);
            tournament.Id = (long)inserted[t.Schema.ColumnIndex("id")];
            return tournament.Id;
        }

        public void Update(TournamentRecord tournament)
        {
            Table t = Writable(TournamentsTable);
            object[] row = TournamentRow(t.Schema, tournament, tournament.Id);
            // The key comes from the row itself, so the record's Id decides which stored row is
            // replaced.
            Em.StoreTransaction.Update(t, RowKey.Of(t.Schema, row), row);
        }

        /** <summary>The announcement's row: <paramref name="id"/> is null only on the first insert, which assigns it.</summary> */
        static object[] TournamentRow(TableSchema s, TournamentRecord t, long? id)
        {
            object[] row = new object[s.Columns.Count];
            // A null long? boxes to a null cell, and a set value boxes to a plain long.
            row[s.ColumnIndex("id")] = id;
            row[s.ColumnIndex("signup_at")] = t.SignupAt;
            row[s.ColumnIndex("checkin_at")] = t.CheckinAt;
            row[s.ColumnIndex("starts_at")] = t.StartsAt;
            // The phase is stored as its enum name, and ReadTournament parses it back with
            // Enum.Parse, so renaming a phase makes older rows unreadable.
            row[s.ColumnIndex("state")] = t.Phase.ToString();
            // Written as long because ReadTournament unboxes with (int)(long), which throws on a
            // boxed int.
            row[s.ColumnIndex("players")] = (long)t.Players;
            row[s.ColumnIndex("pool")] = (long)t.Pool;
            row[s.ColumnIndex("note")] = t.Note;
            row[s.ColumnIndex("finished_at")] = t.FinishedAt;
            return row;
        }

        // ===== signups =====

        public List<EntrantRecord> Entrants(long tournamentId)
        {
            List<EntrantRecord> entrants = new List<EntrantRecord>();
            if (!Available) return entrants;
            TableSchema s = Table(EntrantsTable).Schema;
            int tid = s.ColumnIndex("tournament_id");
            List<object[]> matches = Em.SelectRows(EntrantsTable, r => Equals(r[tid], tournamentId));
            foreach (object[] row in matches) entrants.Add(ReadEntrant(s, row));
            // Signup order, then profile id.
            entrants.Sort((a, b) => a.SignedUpAt == b.SignedUpAt
                ? a.ProfileId.CompareTo(b.ProfileId)
                : a.SignedUpAt.CompareTo(b.SignedUpAt));
            return entrants;
        }

        public void Save(EntrantRecord entrant)
        {
            Table t = Writable(EntrantsTable);
            TableSchema s = t.Schema;
            object[] row = new object[s.Columns.Count];
            row[s.ColumnIndex("tournament_id")] = entrant.TournamentId;
            row[s.ColumnIndex("profile_id")] = (long)entrant.ProfileId;
            row[s.ColumnIndex("signed_up_at")] = entrant.SignedUpAt;
            row[s.ColumnIndex("checked_in_at")] = entrant.CheckedInAt;
            row[s.ColumnIndex("deck_name")] = entrant.DeckName;
            // Deck and sideboard are stored as text and turned back into card lists by
            // CardSnapshot.Parse in ReadEntrant.
            row[s.ColumnIndex("deck")] = CardSnapshot.Format(entrant.Deck);
            row[s.ColumnIndex("sideboard")] = CardSnapshot.Format(entrant.Sideboard);
            row[s.ColumnIndex("fee_paid")] = (long)entrant.FeePaid;
            row[s.ColumnIndex("refunded")] = (long)entrant.Refunded;
            // The cast to object lets null and the boxed long share one conditional type; a null
            // place stays a null cell.
            row[s.ColumnIndex("place")] = entrant.Place == null ? null : (object)(long)entrant.Place.Value;
            row[s.ColumnIndex("series_won")] = (long)entrant.SeriesWon;
            row[s.ColumnIndex("prize")] = (long)entrant.Prize;
            // The row is written whole, so any column not set above is stored as null.
            Upsert(t, row);
        }

        public void Remove(long tournamentId, int profileId)
        {
            Table t = Writable(EntrantsTable);
            // The profile id is boxed as long so that it equals the long cell written by Save.
            Em.StoreTransaction.Delete(t, new RowKey(new object[] { tournamentId, (long)profileId }));
        }

        // ===== games =====

        /** <summary>Record a game a tournament played; a game already recorded is left alone.</summary> */
        public void RecordGame(long gameId, long tournamentId, int matchNo, int gameNo)
        {
            Table t = Writable(GamesTable);
            TableSchema s = t.Schema;
            // A game already present is not inserted a second time, so repeated calls for one game
            // id leave its row unchanged.
            if (Em.SelectRows(GamesTable, r => Equals(r[Column(GamesTable, "game_id")], gameId)).Count > 0) return;
            object[] row = new object[s.Columns.Count];
            row[s.ColumnIndex("game_id")] = gameId;
            row[s.ColumnIndex("tournament_id")] = tournamentId;
            // Match and game numbers are widened to long, matching the other integer cells.
            row[s.ColumnIndex("match_no")] = (long)matchNo;
            row[s.ColumnIndex("game_no")] = (long)gameNo;
            Em.StoreTransaction.Insert(t, row);
        }

        /** <summary>Mark who won a recorded game.</summary> */
        public void SetGameWinner(long gameId, int winnerId)
        {
            Table t = Writable(GamesTable);
            List<object[]> rows = Em.SelectRows(GamesTable, r => Equals(r[Column(GamesTable, "game_id")], gameId));
            // An unrecorded game is ignored rather than treated as an error.
            if (rows.Count == 0) return;
            // The row is cloned so the array returned by SelectRows is not changed before Update
            // receives it.
            object[] row = (object[])rows[0].Clone();
            row[t.Schema.ColumnIndex("winner_id")] = (long)winnerId;
            Em.StoreTransaction.Update(t, RowKey.Of(t.Schema, row), row);
        }

        /** <summary>Is this game one a tournament played?</summary> */
        public bool IsTournamentGame(long gameId)
        {
            // Available is checked first, so Column never asks for a missing table, which
            // Database.Table would answer with a StoreException.
            return Available && Em.SelectRows(GamesTable, r => Equals(r[Column(GamesTable, "game_id")], gameId)).Count > 0;
        }

        // ===== standings and profile =====

        /**
         * <summary>The places (first to third) a hunter won in finished tournaments, oldest
         * first.</summary>
         */
        public List<Finish> Finishes(int profileId)
        {
            List<Finish> finishes = new List<Finish>();
            if (!Available) return finishes;
            TableSchema s = Table(EntrantsTable).Schema;
            int pid = s.ColumnIndex("profile_id");
            List<object[]> matches = Em.SelectRows(EntrantsTable, r => Equals(r[pid], (long)profileId));
            foreach (object[] row in matches)
            {
                EntrantRecord e = ReadEntrant(s, row);
                // Only places 1 to 3 with at least one series won count: place 2 with SeriesWon 0
                // is skipped.
                if (e.Place == null || e.Place.Value < 1 || e.Place.Value > 3 || e.SeriesWon < 1) continue;
                // Each entrant looks up its tournament separately, through a filtered read of the
                // tournaments table.
                TournamentRecord t = Find(e.TournamentId);
                // A place still being played, or abandoned, has not been won yet.
                if (t == null || t.Phase != TournamentPhase.FINISHED) continue;
                // Place 1 maps to Tooth 0, place 3 to Tooth 2; a finished tournament without
                // FinishedAt is dated by StartsAt.
                finishes.Add(new Finish((Tooth)(e.Place.Value - 1), t.FinishedAt ?? t.StartsAt));
            }
            // Sorts by date, oldest first, whatever order the entrant rows came back in.
            finishes.Sort((a, b) => a.At.CompareTo(b.At));
            return finishes;
        }

        /** <summary>Whether the profile hides its tournament necklace.</summary> */
        public bool NecklaceHidden(int profileId)
        {
            if (!Available) return false;
            List<object[]> rows = Em.SelectRows(ProfilesTable, r => Equals(r[Column(ProfilesTable, "profile_id")], (long)profileId));
            // A profile with no row shows its necklace; Convert.ToInt64 accepts any numeric cell,
            // and any nonzero value means hidden.
            return rows.Count > 0 && Convert.ToInt64(rows[0][Table(ProfilesTable).Schema.ColumnIndex("hide_necklace")], CultureInfo.InvariantCulture) != 0;
        }

        public void SetNecklaceHidden(int profileId, bool hidden)
        {
            Table t = Writable(ProfilesTable);
            object[] row = new object[t.Schema.Columns.Count];
            row[t.Schema.ColumnIndex("profile_id")] = (long)profileId;
            // Stored as 1 or 0, which NecklaceHidden reads back as nonzero or zero.
            row[t.Schema.ColumnIndex("hide_necklace")] = hidden ? 1L : 0L;
            Upsert(t, row);
        }

        // ===== reading and writing the tables =====

        static EntityManager Em => Dao.EntityManager();

        /** <summary>The store's table of that name.</summary> */
        static global::CallersBane.Server.Store.Table Table(string name)
        {
            // Database.Table throws a StoreException for an unknown name, so callers check
            // Available before reaching here.
            return Persistence.Database.Table(name);
        }

        /** <summary>The column's index in the table.</summary> */
        static int Column(string table, string column)
        {
            return Table(table).Schema.ColumnIndex(column);
        }

        /**
         * <summary>The table, asked for by a write: a store without the tournament tables refuses
         * the write.</summary>
         */
        Table Writable(string name)
        {
            // Throws before any table lookup, so a store without these tables never stages a
            // partial write.
            if (!Available) throw new InvalidOperationException("The store has no tournament tables");
            return Table(name);
        }

        /** <summary>The newest (highest id) tournament the given test accepts.</summary> */
        TournamentRecord Latest(Func<TournamentRecord, bool> which)
        {
            if (!Available) return null;
            TableSchema s = Table(TournamentsTable).Schema;
            TournamentRecord latest = null;
            // Every returned row is parsed, and the highest id that passes the test is kept: with
            // id 4 in SIGNUP and id 7 FINISHED, FindOpen gives 4 and FindLastClosed gives 7.
            foreach (object[] row in Em.SelectRows(TournamentsTable, null))
            {
                TournamentRecord t = ReadTournament(s, row);
                if (which(t) && (latest == null || t.Id > latest.Id)) latest = t;
            }
            return latest;
        }

        /**
         * <summary>Write a row that may or may not already exist: insert it when absent, update it
         * when present.</summary>
         */
        static void Upsert(global::CallersBane.Server.Store.Table t, object[] row)
        {
            Transaction tx = Em.StoreTransaction;
            RowKey key = RowKey.Of(t.Schema, row);
            // The key is looked up through the current transaction, and the result decides between
            // an insert and a full-row update.
            if (t.Get(key, tx) == null) tx.Insert(t, row);
            else tx.Update(t, key, row);
        }

        static TournamentRecord ReadTournament(global::CallersBane.Server.Store.TableSchema s, object[] row)
        {
            return new TournamentRecord
            {
                Id = (long)row[s.ColumnIndex("id")],
                SignupAt = (long)row[s.ColumnIndex("signup_at")],
                CheckinAt = (long)row[s.ColumnIndex("checkin_at")],
                StartsAt = (long)row[s.ColumnIndex("starts_at")],
                Phase = (TournamentPhase)Enum.Parse(typeof(TournamentPhase), (string)row[s.ColumnIndex("state")]),
                Players = (int)(long)row[s.ColumnIndex("players")],
                Pool = (int)(long)row[s.ColumnIndex("pool")],
                Note = (string)row[s.ColumnIndex("note")],
                FinishedAt = (long?)row[s.ColumnIndex("finished_at")]
            };
        }

        static EntrantRecord ReadEntrant(global::CallersBane.Server.Store.TableSchema s, object[] row)
        {
            return new EntrantRecord
            {
                TournamentId = (long)row[s.ColumnIndex("tournament_id")],
                ProfileId = (int)(long)row[s.ColumnIndex("profile_id")],
                SignedUpAt = (long)row[s.ColumnIndex("signed_up_at")],
                CheckedInAt = (long?)row[s.ColumnIndex("checked_in_at")],
                DeckName = (string)row[s.ColumnIndex("deck_name")],
                Deck = CardSnapshot.Parse((string)row[s.ColumnIndex("deck")]),
                Sideboard = CardSnapshot.Parse((string)row[s.ColumnIndex("sideboard")]),
                FeePaid = (int)(long)row[s.ColumnIndex("fee_paid")],
                Refunded = (int)(long)row[s.ColumnIndex("refunded")],
                Place = row[s.ColumnIndex("place")] == null ? (int?)null : (int)(long)row[s.ColumnIndex("place")],
                SeriesWon = (int)(long)row[s.ColumnIndex("series_won")],
                Prize = (int)(long)row[s.ColumnIndex("prize")]
            };
        }
    }
}
