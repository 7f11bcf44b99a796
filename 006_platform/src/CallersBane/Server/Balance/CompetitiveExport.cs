/*
 * Builds one JSON document of stored competitive games, the profiles that played them and the card
 * types they used. Export reads the game table, builds lookups keyed by game and profile from the
 * stats, rating and card tables, and then writes each game with a white and a black player object.
 * While it does this it fills two sorted id sets, and Profiles and CardTypes later read those sets
 * to emit only the players and cards that were referenced. All table access goes through Rows,
 * which maps column names to positions using the table schema.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using com.google.gson;

using javax.persistence;

using platform.model.entity;

using CallersBane.Server.Store;

namespace CallersBane.Server.Balance
{
    /// <summary>
    /// Produces the competitive export document.
    /// </summary>
    public static class CompetitiveExport
    {
        /// <summary>
        /// Exports persistent competitive data only.
        ///
        /// An absent competitive ledger is an older or empty store, not a partial export.
        /// Corruption or incomplete related rows during an existing ledger would silently
        /// discard games from the export, so those continue to fail loudly.
        /// </summary>
        public static JsonObject Export(long exportedAt)
        {
            // Fails before any output is built when no store is open.
            Database db = Persistence.Database ?? throw new InvalidOperationException("No store is open");
            JsonObject root = new JsonObject();
            root.AddProperty("exportedAt", exportedAt);

            JsonArray games = new JsonArray();
            SortedSet<int> profileIds = new SortedSet<int>();
            SortedSet<int> cardTypeIds = new SortedSet<int>();
            // Both competitive tables are required; if either is missing, games stays empty and
            // the profile and card-type sets stay empty, so the later sections only cover nothing.
            if (db.HasTable("competitive_games") && db.HasTable("competitive_game_cards"))
            {
                Rows gameRows = new Rows(db, "competitive_games");
                HashSet<long> gameIds = new HashSet<long>();
                foreach (object[] row in gameRows.All())
                {
                    gameIds.Add(gameRows.Long(row, "game_id"));
                }
                // These lookups only hold rows whose game id appears in competitive_games. A
                // duplicate (game, profile) pair keeps the last row read.
                Dictionary<ValueTuple<long, int>, object[]> gameStats = ByGameAndProfile(db, "game_player_stats", gameIds);
                Dictionary<ValueTuple<long, int>, object[]> ratings = ByGameAndProfile(db, "game_rating", gameIds);
                Dictionary<ValueTuple<long, int>, List<object[]>> cards = CardsByGameAndProfile(db, gameIds);
                // These readers are only used on rows taken from the lookups above, and those
                // lookups are empty whenever the table is absent.
                Rows scores = db.HasTable("game_player_stats") ? new Rows(db, "game_player_stats") : null;
                Rows ratingRows = db.HasTable("game_rating") ? new Rows(db, "game_rating") : null;

                List<object[]> gameOrder = new List<object[]>(gameRows.All());
                // Sorting by game id gives a fixed output order whatever order the store returns;
                // for example, ids 7, 3, 5 are written as 3, 5, 7.
                gameOrder.Sort((a, b) => gameRows.Long(a, "game_id").CompareTo(gameRows.Long(b, "game_id")));
                foreach (object[] row in gameOrder)
                {
                    long gameId = gameRows.Long(row, "game_id");
                    JsonObject game = new JsonObject();
                    game.AddProperty("gameId", gameId);
                    game.AddProperty("kind", gameRows.String(row, "kind"));
                    game.AddProperty("tournamentId", gameRows.NullableLong(row, "tournament_id"));
                    game.AddProperty("matchNo", gameRows.NullableLong(row, "match_no"));
                    game.AddProperty("gameNo", gameRows.NullableLong(row, "game_no"));
                    game.AddProperty("startedAt", gameRows.Long(row, "started_at"));
                    game.AddProperty("endedAt", gameRows.Long(row, "ended_at"));
                    game.AddProperty("rounds", gameRows.Long(row, "rounds"));
                    game.AddProperty("buildId", gameRows.String(row, "build_id"));
                    // A stored winner of 0 is white and any other value is black; a missing one
                    // is exported as null.
                    long? winner = gameRows.NullableLong(row, "winner");
                    game.AddProperty("winner", winner == null ? null : winner == 0 ? "white" : "black");
                    game.AddProperty("endReason", gameRows.String(row, "end_reason"));
                    // Column names are built from the seat prefix, so "white" reads
                    // white_profile_id, white_rating_before and so on; the white object is always
                    // added before the black one.
                    foreach (string seat in new[] { "white", "black" })
                    {
                        int profileId = (int)gameRows.Long(row, seat + "_profile_id");
                        profileIds.Add(profileId);
                        JsonObject player = new JsonObject();
                        player.AddProperty("profileId", profileId);
                        player.AddProperty("ratingBefore", gameRows.Long(row, seat + "_rating_before"));
                        player.AddProperty("ratingAfter", gameRows.Long(row, seat + "_rating_after"));
                        player.AddProperty("resources", gameRows.String(row, seat + "_resources"));
                        // A player with no rating row gets a null enjoyment, and one with no stats
                        // row gets null damage values.
                        ratings.TryGetValue(new ValueTuple<long, int>(gameId, profileId), out object[] ratingRow);
                        player.AddProperty("enjoyment", ratingRow == null ? null : Enjoyment(ratingRows, ratingRow));
                        gameStats.TryGetValue(new ValueTuple<long, int>(gameId, profileId), out object[] scoreRow);
                        player.AddProperty("idolDamage", scoreRow == null ? null : (long?)scores.NullableLong(scoreRow, "dealt_idol_damage"));
                        player.AddProperty("unitDamage", scoreRow == null ? null : (long?)scores.NullableLong(scoreRow, "dealt_unit_damage"));
                        cards.TryGetValue(new ValueTuple<long, int>(gameId, profileId), out List<object[]> cardRows);
                        // A player with no card rows still gets an empty cards array. Cards also
                        // records each card type it writes into cardTypeIds.
                        player.Add("cards", Cards(db, (cardRows as List<object[]>) ?? new List<object[]>(), cardTypeIds));
                        game.Add(seat, player);
                    }
                    games.Add(game);
                }
            }

            // Profiles and CardTypes must run after the game loop, because they emit only the ids
            // that the loop collected.
            root.Add("games", games);
            root.Add("profiles", Profiles(db, profileIds));
            root.Add("cardTypes", CardTypes(db, cardTypeIds));
            return root;
        }

        /// <summary>
        /// Only a positive rating counts: a stored 0 or a null gives null, and 4 gives 4.
        /// </summary>
        private static long? Enjoyment(Rows columns, object[] row)
        {
            long? rating = columns.NullableLong(row, "rating");
            return rating > 0 ? rating : null;
        }

        /// <summary>
        /// Sorts the caller's list in place by card type ascending and adds every type written to
        /// the shared set that CardTypes uses later.
        /// </summary>
        private static JsonArray Cards(Database db, List<object[]> rows, SortedSet<int> cardTypeIds)
        {
            Rows columns = new Rows(db, "competitive_game_cards");
            rows.Sort((a, b) => columns.Long(a, "card_type_id").CompareTo(columns.Long(b, "card_type_id")));
            JsonArray result = new JsonArray();
            foreach (object[] row in rows)
            {
                JsonObject card = new JsonObject();
                card.AddProperty("type", columns.Long(row, "card_type_id"));
                cardTypeIds.Add((int)columns.Long(row, "card_type_id"));
                card.AddProperty("inDeck", columns.Long(row, "in_deck"));
                card.AddProperty("drawn", columns.Long(row, "drawn"));
                card.AddProperty("played", columns.Long(row, "played"));
                card.AddProperty("sacrificed", columns.Long(row, "sacrificed"));
                result.Add(card);
            }
            return result;
        }

        /// <summary>
        /// Emits one entry per collected profile id in ascending order. Network hashes are gathered
        /// only for those ids and are deduplicated and ordered ordinally. An id with no profiles
        /// row still appears, with a null name and a null created value.
        /// </summary>
        private static JsonArray Profiles(Database db, SortedSet<int> profileIds)
        {
            Dictionary<int, SortedSet<string>> networks = new Dictionary<int, SortedSet<string>>();
            if (db.HasTable("login_networks"))
            {
                Rows rows = new Rows(db, "login_networks");
                foreach (object[] row in rows.All())
                {
                    int id = (int)rows.Long(row, "profile_id");
                    // Rows for profiles not referenced by any exported game are skipped, so their
                    // hashes never enter the output.
                    if (!profileIds.Contains(id))
                    {
                        continue;
                    }
                    if (!networks.TryGetValue(id, out SortedSet<string> set))
                    {
                        set = new SortedSet<string>(StringComparer.Ordinal);
                        networks[id] = set;
                    }
                    set.Add(rows.String(row, "network_hash"));
                }
            }

            Rows profileRows = new Rows(db, "profiles");
            Dictionary<int, object[]> byId = new Dictionary<int, object[]>();
            foreach (object[] row in profileRows.All())
            {
                int id = (int)profileRows.Long(row, "id");
                if (profileIds.Contains(id))
                {
                    byId[id] = row;
                }
            }

            JsonArray result = new JsonArray();
            foreach (int id in profileIds)
            {
                JsonObject profile = new JsonObject();
                profile.AddProperty("id", id);
                byId.TryGetValue(id, out object[] row);
                profile.AddProperty("name", row == null ? null : profileRows.String(row, "name"));
                profile.AddProperty("created", row == null ? null : profileRows.NullableLong(row, "created"));
                JsonArray hashes = new JsonArray();
                if (networks.TryGetValue(id, out SortedSet<string> set))
                {
                    foreach (string hash in set)
                    {
                        hashes.Add(new JsonPrimitive(hash));
                    }
                }
                profile.Add("networks", hashes);
                result.Add(profile);
            }
            return result;
        }

        /// <summary>
        /// Returns an empty array when the table is absent. Unlike profiles, a collected id with no
        /// card_types row is left out instead of written with nulls.
        /// </summary>
        private static JsonArray CardTypes(Database db, SortedSet<int> cardTypeIds)
        {
            JsonArray result = new JsonArray();
            if (!db.HasTable("card_types"))
            {
                return result;
            }
            Rows rows = new Rows(db, "card_types");
            // The sorted dictionary makes the output come out in ascending card type id order.
            SortedDictionary<int, object[]> byId = new SortedDictionary<int, object[]>();
            foreach (object[] row in rows.All())
            {
                int id = (int)rows.Long(row, "id");
                if (cardTypeIds.Contains(id))
                {
                    byId[id] = row;
                }
            }
            foreach (KeyValuePair<int, object[]> entry in byId)
            {
                JsonObject card = new JsonObject();
                card.AddProperty("id", entry.Key);
                card.AddProperty("name", rows.String(entry.Value, "name"));
                card.AddProperty("kind", rows.String(entry.Value, "kind"));
                // Each cost column is written under its bare suffix, so cost_decay becomes
                // "decay".
                foreach (string suffix in new[] { "decay", "order", "growth", "energy" })
                {
                    card.AddProperty(suffix, rows.Long(entry.Value, "cost_" + suffix));
                }
                card.AddProperty("rarity", rows.Long(entry.Value, "rarity"));
                card.AddProperty("set", rows.Long(entry.Value, "set"));
                result.Add(card);
            }
            return result;
        }

        /// <summary>
        /// Returns an empty map when the table is absent, which makes every later lookup miss and
        /// yields nulls in the export.
        /// </summary>
        private static Dictionary<ValueTuple<long, int>, object[]> ByGameAndProfile(Database db, string table, HashSet<long> gameIds)
        {
            Dictionary<ValueTuple<long, int>, object[]> result = new Dictionary<ValueTuple<long, int>, object[]>();
            if (!db.HasTable(table))
            {
                return result;
            }
            Rows rows = new Rows(db, table);
            foreach (object[] row in rows.All())
            {
                long gameId = rows.Long(row, "game_id");
                if (gameIds.Contains(gameId))
                {
                    result[new ValueTuple<long, int>(gameId, (int)rows.Long(row, "profile_id"))] = row;
                }
            }
            return result;
        }

        /// <summary>
        /// There is no table check here; Export only calls this after confirming that
        /// competitive_game_cards exists. Rows are grouped into a list per (game, profile).
        /// </summary>
        private static Dictionary<ValueTuple<long, int>, List<object[]>> CardsByGameAndProfile(Database db, HashSet<long> gameIds)
        {
            Dictionary<ValueTuple<long, int>, List<object[]>> result =
                new Dictionary<ValueTuple<long, int>, List<object[]>>();
            Rows rows = new Rows(db, "competitive_game_cards");
            foreach (object[] row in rows.All())
            {
                long gameId = rows.Long(row, "game_id");
                if (!gameIds.Contains(gameId))
                {
                    continue;
                }
                ValueTuple<long, int> key = new ValueTuple<long, int>(gameId, (int)rows.Long(row, "profile_id"));
                if (!result.TryGetValue(key, out List<object[]> list))
                {
                    list = new List<object[]>();
                    result[key] = list;
                }
                list.Add(row);
            }
            return result;
        }

        /// <summary>
        /// Reads the schema once when constructed and resolves each column name to its position
        /// whenever a value is read.
        /// </summary>
        private sealed class Rows
        {
            private readonly string table;
            private readonly TableSchema schema;

            public Rows(Database db, string table)
            {
                this.table = table;
                schema = db.Table(table).Schema;
            }

            public List<object[]> All()
            {
                return Dao.EntityManager().SelectRows(table, null);
            }

            public long Long(object[] row, string column)
            {
                // A null column reads as 0 here; use NullableLong where null must stay
                // distinguishable.
                return NullableLong(row, column).GetValueOrDefault();
            }

            public long? NullableLong(object[] row, string column)
            {
                object value = row[schema.ColumnIndex(column)];
                // Converts whatever numeric type the store returned to a long, using the invariant
                // culture.
                return value == null ? (long?)null : Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }

            public string String(object[] row, string column)
            {
                // A direct cast, so a null stays null and a non-string value throws.
                return (string)row[schema.ColumnIndex(column)];
            }
        }
    }
}
