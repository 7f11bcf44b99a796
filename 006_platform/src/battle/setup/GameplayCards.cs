/*
 * Keeps one shared CardDatabase, built by reading every card-type and rule-description row,
 * writing them to JSON and parsing that with CardDatabase.FromJson. An optional cost table is
 * applied to each fresh database. initLock serialises loading and cost-table swaps. UseCostTable
 * clears the cache and, for a non-null table, reloads at once, so a load failure surfaces to the
 * caller and the table is reverted. The file also converts cards between the platform entity model
 * and the gameplay Card, resolving types through the cached database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.google.gson;
using CallersBane.Gameplay;
using platform.bootstrapper;
using platform.model.entity;
using platform.model.entity.card;
using Card = CallersBane.Gameplay.Card;
using CardType = platform.model.entity.card.CardType;

namespace battle.setup {
    public static class GameplayCards {
        private static readonly object initLock = new object();
        private static CardDatabase cards;
        /// <summary>
        /// volatile because CostTable() reads it without taking initLock.
        /// </summary>
        private static volatile CostTable costTable;

        public static CardDatabase Cards() {
            lock (initLock) {
                // Lazy load: this runs on the first call and again after UseCostTable has cleared
                // the cache.
                if (cards == null) {
                    CardDatabase db = Load();
                    // The table is applied before the database is published to the field, so no
                    // caller sees an unadjusted database while a table is set.
                    if (costTable != null) costTable.ApplyTo(db);
                    cards = db;
                }
                return cards;
            }
        }

        public static CostTable CostTable() {
            return costTable;
        }

        public static void UseCostTable(CostTable table) {
            lock (initLock) {
                costTable = table;
                // Dropping the cache forces the next Cards() to rebuild. With a null table it
                // returns here and the rebuild waits for the next Cards() call.
                cards = null;
                if (table == null) return;
                try {
                    // Re-entering initLock from Cards() is allowed because C# monitors are
                    // reentrant. On failure the table is cleared and cards stays null, so the next
                    // Cards() loads without a table.
                    Cards();
                } catch (Exception) {
                    costTable = null;
                    throw;
                }
            }
        }

        private static CardDatabase Load() {
            javax.persistence.EntityManager em = Dao.EntityManager();
            JsonArray rows = new JsonArray();
            foreach (JsonObject row in em
                .Query<CardType>()
                .Select(r => {
                    JsonObject o = new JsonObject();
                    o.AddProperty("id", r.Long("id"));
                    o.AddProperty("name", r.Str("name"));
                    // kind is stringified with the invariant culture so the text does not depend
                    // on the server locale.
                    o.AddProperty("kind", Convert.ToString(r["kind"], System.Globalization.CultureInfo.InvariantCulture));
                    o.AddProperty("type", r.Str("subTypesStr"));
                    o.AddProperty("ap", r.Long("ap"));
                    o.AddProperty("ac", r.Long("ac"));
                    o.AddProperty("hp", r.Long("hp"));
                    o.AddProperty("cost_decay", r.Long("costDecay"));
                    o.AddProperty("cost_order", r.Long("costOrder"));
                    o.AddProperty("cost_growth", r.Long("costGrowth"));
                    o.AddProperty("cost_energy", r.Long("costEnergy"));
                    o.AddProperty("rarity", r.Long("rarity"));
                    o.AddProperty("set", r.Long("set"));
                    o.AddProperty("public", r.Long("available"));
                    o.AddProperty("rules", r.Str("rules"));
                    o.AddProperty("tags", r.Str("tagsStr"));
                    // Absent references are written as explicit JSON nulls, which SerializeNulls
                    // then keeps in the output.
                    o.AddProperty("card_image_id", r["cardImage"] == null ? (long?)null : r.Long("cardImage"));
                    o.AddProperty("animation_preview_image_id", r["animationPreviewImage"] == null ? (long?)null : r.Long("animationPreviewImage"));
                    o.AddProperty("animation_preview_info", r.Str("animationPreviewInfo"));
                    o.AddProperty("animation_bundle_id", r["animationBundle"] == null ? (long?)null : r.Long("animationBundle"));
                    return o;
                })) {
                rows.Add(row);
            }
            JsonArray ruleRows = new JsonArray();
            foreach (JsonObject row in em
                .Query<RuleDescEntity>()
                .Select(r => {
                    JsonObject o = new JsonObject();
                    o.AddProperty("name", r.Str("name"));
                    o.AddProperty("displayName", r.Str("displayName"));
                    o.AddProperty("description", r.Str("description"));
                    o.AddProperty("isPassive", r.Long("isPassive"));
                    return o;
                })) {
                ruleRows.Add(row);
            }
            return CardDatabase.FromJson(SerializeNulls(rows), SerializeNulls(ruleRows));
        }

        // Gson's default toJson drops null members; the loader needs nulls preserved.
        private static string SerializeNulls(JsonArray rows) {
            return new GsonBuilder().SerializeNulls().Create().ToJson(rows);
        }

        // --- core <-> mutable Card model conversion -------------------------

        public static Card ToGameplay(platform.model.entity.card.Card card) {
            // The owner defaults to 0 when unset. The type is resolved through Cards(), so the
            // first conversion can trigger the database load.
            return new Card(card.Id().Value, card.owner.GetValueOrDefault(),
                    Cards().ById((int) card.type.Id().Value)) {
                Tradable = card.tradable,
                Level = (byte) card.level
            };
        }

        /// <summary>
        /// Converts one by one and keeps the input order.
        /// </summary>
        public static List<Card> ToGameplay(IEnumerable<platform.model.entity.card.Card> cards) {
            List<Card> result = new List<Card>();
            foreach (platform.model.entity.card.Card card in cards) result.Add(ToGameplay(card));
            return result;
        }

        public static platform.model.entity.card.Card FromGameplay(Card card) {
            // The type is looked up by id through CardType.Find rather than the cached database.
            // The level is narrowed back to sbyte.
            return new platform.model.entity.card.Card((int) card.Owner,
                    CardType.Find((short) card.Type.Id)) {
                id = card.Id,
                tradable = card.Tradable,
                level = (sbyte) card.Level
            };
        }

        public static List<platform.model.entity.card.Card> FromGameplay(IEnumerable<Card> cards) {
            List<platform.model.entity.card.Card> result = new List<platform.model.entity.card.Card>();
            foreach (Card card in cards) result.Add(FromGameplay(card));
            return result;
        }

    }
}
