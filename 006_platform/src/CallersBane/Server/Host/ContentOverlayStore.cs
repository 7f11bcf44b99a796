/*
 * Loads a content folder, overlays its cards onto the existing card_types and rule_descs rows, and
 * writes the results back inside one store transaction: card rows, card art, rule descriptions and
 * keyword strings. Directory finds the folder from the config or the environment, and Apply does
 * the work. Rows turns table rows into name-keyed dictionaries for the overlay, and Upsert turns
 * them back into ordinal arrays and inserts or updates by key. Any exception rolls the whole
 * transaction back and rethrows, while overlay problems are only logged and returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CallersBane.Gameplay;
using CallersBane.Server.Store;

namespace CallersBane.Server.Host
{
    /// Applies content cards, their rule descriptions, art and keyword texts to the catalog through the store.
    public static class ContentOverlayStore
    {
        public const string ConfigKey = "content.dir";
        public const string Env = "CALLERSBANE_CONTENT";

        /// <summary>
        /// The config value wins over the environment variable; if both are empty the result is
        /// null, which Apply treats as no content.
        /// </summary>
        public static string Directory(ServerConfig config)
        {
            string v = config.Get(ConfigKey);
            if (string.IsNullOrEmpty(v)) v = Environment.GetEnvironmentVariable(Env);
            return !string.IsNullOrEmpty(v) ? v : null;
        }

        /// <summary>
        /// Returns the problems the overlay reported. A blank path, a missing folder, or a store
        /// without card_types or rule_descs returns an empty list and writes nothing.
        /// </summary>
        public static List<ContentProblem> Apply(Database db, string contentDir)
        {
            var problems = new List<ContentProblem>();
            if (string.IsNullOrEmpty(contentDir)) return problems;
            if (!System.IO.Directory.Exists(contentDir))
            {
                Log("content folder " + contentDir + " does not exist; no content loaded");
                return problems;
            }
            if (!db.HasTable("card_types") || !db.HasTable("rule_descs")) return problems;
            Table cards = db.Table("card_types"), rules = db.Table("rule_descs");

            var tx = db.Begin();
            try
            {
                // Reading the folder happens inside the try, so a failure there also rolls back
                // and rethrows.
                var overlay = ContentOverlay.FromDirectory(contentDir);
                var result = overlay.Apply(Rows(cards, tx), Rows(rules, tx), false);
                problems.AddRange(overlay.Problems);
                foreach (var problem in overlay.Problems) Log(problem.ToString());

                // Art is written only when the store has an images table; without one, each card
                // keeps the card_image_id the overlay left in its row.
                Table images = db.HasTable("images") ? db.Table("images") : null;
                foreach (var entry in result.Applied)
                {
                    long id = Convert.ToInt64(entry.Row["id"], CultureInfo.InvariantCulture);
                    // Custom ids only: a tuned card whose art is missing keeps whatever art the catalog
                    // already has rather than getting a placeholder that would replace real art.
                    string art = images != null && id >= ContentArt.FirstCardId ? ContentArt.FileFor(contentDir, entry.Source) : null;
                    if (art != null)
                    {
                        var png = File.ReadAllBytes(art);
                        long imageId = ContentArt.ImageId(id, png);
                        Upsert(tx, images, new Dictionary<string, object>
                        {
                            { "id", imageId }, { "data", png }, { "hash", ContentArt.Hash(png) }
                        });
                        // Setting card_image_id before the card upsert at the end of the loop is
                        // what links the card to the image just written.
                        entry.Row["card_image_id"] = imageId;
                    }
                    else if (images != null && entry.Row["card_image_id"] == null)
                    {
                        // Only cards with no image at all get a placeholder. Its id is 9000000
                        // plus the card id, so card 42 gets image 9000042, and loading again
                        // overwrites that same image row.
                        long imageId = PlaceholderArt.ImageId(id);
                        Upsert(tx, images, new Dictionary<string, object>
                        {
                            { "id", imageId }, { "data", PlaceholderArt.CardImage(ColorOf(entry.Row)) },
                            { "hash", "content-placeholder" }
                        });
                        entry.Row["card_image_id"] = imageId;
                    }
                    Upsert(tx, cards, entry.Row);
                    // Rule descriptions are upserted after their card, each located by the
                    // rule_descs key.
                    foreach (var ruleDesc in entry.RuleDescs) Upsert(tx, rules, ruleDesc);
                }
                if (db.HasTable("string_map"))
                {
                    Table strings = db.Table("string_map");
                    // Keywords from all applied cards go into string_map by key. A key repeated
                    // across cards ends up with the value written last, because the second upsert
                    // updates the first.
                    foreach (var keyword in result.Applied.SelectMany(e => e.Keywords))
                        Upsert(tx, strings, new Dictionary<string, object> { { "key", keyword.Key }, { "value", keyword.Value } });
                }
                // Commit comes only after every card, image, rule and keyword write has succeeded;
                // the summary is logged after the commit.
                tx.Commit();
                Log($"{result.Applied.Count} content card(s) from {Path.GetFullPath(contentDir)}" +
                    (result.Applied.Count > 0 ? ": " + string.Join(", ", result.Applied.Select(e => e.Name)) : ""));
            }
            catch (Exception)
            {
                tx.Rollback();
                throw;
            }
            return problems;
        }

        /// <summary>
        /// Copies every row into a dictionary keyed by column name, widening float cells to double.
        /// </summary>
        static List<Dictionary<string, object>> Rows(Table t, Transaction tx) =>
            t.Select(tx, null).Select(row =>
            {
                var d = new Dictionary<string, object>();
                foreach (var c in t.Schema.Columns) d[c.Name] = row[c.Ordinal] is float f ? (object)(double)f : row[c.Ordinal];
                return d;
            }).ToList();

        // Rows hold column-name-keyed values; the store wants ordinal positions.
        static void Upsert(Transaction tx, Table t, Dictionary<string, object> row)
        {
            // has marks which ordinals the row supplied; a column missing from the dictionary
            // stays null in values with has set to false.
            var values = new object[t.Schema.Columns.Count];
            var has = new bool[values.Length];
            foreach (var column in t.Schema.Columns)
            {
                if (!row.TryGetValue(column.Name, out var value)) continue;
                // Set columns are stored as a comma list in the column's member order. With
                // Members [a, b, c], "c, a" becomes "a,c". A name that is not a member gets index
                // -1 and sorts first; matching ignores case but keeps the given spelling.
                if (column.Kind == ColumnKind.Set && value is string text)
                    value = string.Join(",", text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim())
                        .OrderBy(x => Array.FindIndex(column.Members, m => string.Equals(m, x, StringComparison.OrdinalIgnoreCase))));
                values[column.Ordinal] = value;
                has[column.Ordinal] = true;
            }
            // The key is built from each value normalized for its column; when a row with that key
            // exists it is updated, otherwise the row is inserted.
            var key = RowKey.Of(t.Schema, values.Select((v, i) => Transaction.Normalize(t.Schema.Columns[i], v)).ToArray());
            if (t.Get(key, tx) != null) tx.Update(t, key, values, has, null, null);
            else tx.Insert(t, values, has);
        }

        /// <summary>
        /// Picks the placeholder color from the first positive cost, checked in the order decay,
        /// order, energy, growth. A card with cost_order 2 and cost_growth 3 gets ORDER; one with
        /// no positive cost gets null, which paints the default color.
        /// </summary>
        static ResourceType? ColorOf(Dictionary<string, object> row)
        {
            var order = new[] { ResourceType.DECAY, ResourceType.ORDER, ResourceType.ENERGY, ResourceType.GROWTH };
            foreach (var color in order)
            {
                if (!row.TryGetValue("cost_" + color.ToString().ToLowerInvariant(), out var v) || v == null) continue;
                if (Convert.ToInt64(v, CultureInfo.InvariantCulture) > 0) return color;
            }
            return null;
        }

        /// <summary>
        /// Messages go to standard error with a "[content]" prefix.
        /// </summary>
        static void Log(string message) => Console.Error.WriteLine("[content] " + message);
    }
}
