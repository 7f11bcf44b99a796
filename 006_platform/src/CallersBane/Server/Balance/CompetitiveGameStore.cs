/*
 * Persists competitive-game measurements into two tables of the process-wide store database and
 * looks up where a game sits in a tournament. Save writes one game row and then one row per card
 * count, each through Upsert, which inserts when the row's key is absent and otherwise replaces
 * the row, so saving the same game twice overwrites rather than duplicates. Every operation first
 * checks that the database exists and has the tables it needs. Rows are object arrays filled by
 * each table's schema column index, with integer values widened to long.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CallersBane.Server.Store;
using platform.model.entity;

namespace CallersBane.Server.Balance
{
    /// <summary>Reads and writes the competitive-game measurement tables.</summary>
    public sealed class CompetitiveGameStore : ICompetitiveGameStore
    {
        internal const string GamesTable = "competitive_games";
        internal const string CardsTable = "competitive_game_cards";
        private const string TournamentGamesTable = "tournament_games";

        /// <summary>
        /// Both tables must exist. Save repeats this check and throws, so callers test it first.
        /// </summary>
        public bool Available
        {
            get
            {
                Database db = javax.persistence.Persistence.Database;
                return db != null && db.HasTable(GamesTable) && db.HasTable(CardsTable);
            }
        }

        public TournamentGameRef FindTournamentGame(long gameId)
        {
            Database db = javax.persistence.Persistence.Database;
            // A store without a tournament_games table reports every game as non-tournament
            // instead of failing.
            if (db == null || !db.HasTable(TournamentGamesTable)) return null;
            TableSchema schema = db.Table(TournamentGamesTable).Schema;
            int gameIdColumn = schema.ColumnIndex("game_id");

            // Scans for rows whose game_id equals the id. Equals(object, object) compares boxed
            // values, so a match needs the stored value to be a long equal to gameId.
            List<object[]> rows = Em.SelectRows(TournamentGamesTable,
                delegate (object[] row) { return Equals(row[gameIdColumn], gameId); });
            // When several rows match, only the first is used.
            if (rows.Count == 0) return null;

            // Long accepts whatever numeric type the row holds; match and game numbers are then
            // narrowed to int.
            return new TournamentGameRef(
                Long(rows[0][schema.ColumnIndex("tournament_id")]),
                (int)Long(rows[0][schema.ColumnIndex("match_no")]),
                (int)Long(rows[0][schema.ColumnIndex("game_no")]));
        }

        public void Save(CompetitiveGameRecord record)
        {
            if (record == null) throw new ArgumentNullException("record");
            if (!Available) throw new InvalidOperationException("The store has no competitive game tables");

            Database db = javax.persistence.Persistence.Database;
            Table games = db.Table(GamesTable);
            TableSchema gs = games.Schema;

            // Any column not assigned below stays null in the new row.
            object[] game = new object[gs.Columns.Count];
            game[gs.ColumnIndex("game_id")] = record.GameId;
            game[gs.ColumnIndex("kind")] = record.Kind.ToString();
            // For a ranked game, the three tournament columns are null. Otherwise match and game
            // numbers are widened to long, like the other integer columns.
            game[gs.ColumnIndex("tournament_id")] = record.Tournament == null ? null : (object)record.Tournament.TournamentId;
            game[gs.ColumnIndex("match_no")] = record.Tournament == null ? null : (object)(long)record.Tournament.MatchNo;
            game[gs.ColumnIndex("game_no")] = record.Tournament == null ? null : (object)(long)record.Tournament.GameNo;
            game[gs.ColumnIndex("started_at")] = record.StartedAt;
            game[gs.ColumnIndex("ended_at")] = record.EndedAt;
            game[gs.ColumnIndex("rounds")] = (long)record.Rounds;
            game[gs.ColumnIndex("white_profile_id")] = (long)record.WhiteProfileId;
            game[gs.ColumnIndex("black_profile_id")] = (long)record.BlackProfileId;
            game[gs.ColumnIndex("white_rating_before")] = (long)record.WhiteRatingBefore;
            game[gs.ColumnIndex("black_rating_before")] = (long)record.BlackRatingBefore;
            game[gs.ColumnIndex("white_rating_after")] = (long)record.WhiteRatingAfter;
            game[gs.ColumnIndex("black_rating_after")] = (long)record.BlackRatingAfter;
            // The winner is stored as a number: 0 for white, 1 for black.
            game[gs.ColumnIndex("winner")] = (long)(record.Winner == Seat.White ? 0 : 1);
            game[gs.ColumnIndex("end_reason")] = record.EndReason;
            // A missing resource string is stored as empty text, not null.
            game[gs.ColumnIndex("white_resources")] = record.WhiteResources ?? "";
            game[gs.ColumnIndex("black_resources")] = record.BlackResources ?? "";
            game[gs.ColumnIndex("build_id")] = record.BuildId;
            Upsert(games, game);

            Table cardTable = db.Table(CardsTable);
            TableSchema cs = cardTable.Schema;
            // Card rows are only inserted or updated. A row from an earlier save whose key no
            // longer appears in record.Cards stays in the table.
            foreach (CompetitiveCardCount row in record.Cards)
            {
                object[] card = new object[cs.Columns.Count];
                card[cs.ColumnIndex("game_id")] = record.GameId;
                card[cs.ColumnIndex("profile_id")] = (long)row.ProfileId;
                card[cs.ColumnIndex("card_type_id")] = (long)row.CardTypeId;
                card[cs.ColumnIndex("in_deck")] = (long)row.InDeck;
                card[cs.ColumnIndex("drawn")] = (long)row.Drawn;
                card[cs.ColumnIndex("played")] = (long)row.Played;
                card[cs.ColumnIndex("sacrificed")] = (long)row.Sacrificed;
                Upsert(cardTable, card);
            }
        }

        /// <summary>
        /// The entity manager is fetched anew on each use, never cached.
        /// </summary>
        private static javax.persistence.EntityManager Em { get { return Dao.EntityManager(); } }

        /// <summary>
        /// InvariantCulture makes textual numbers parse the same under any server locale.
        /// </summary>
        private static long Long(object value)
        {
            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        private static void Upsert(Table t, object[] row)
        {
            // The key is derived from the row itself, and the existence check and the write share
            // one store transaction.
            Transaction tx = Em.StoreTransaction;
            RowKey key = RowKey.Of(t.Schema, row);
            if (t.Get(key, tx) == null) tx.Insert(t, row, null);
            else tx.Update(t, key, row, null, null, null);
        }
    }
}
