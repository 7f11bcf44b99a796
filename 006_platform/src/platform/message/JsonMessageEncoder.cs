/*
 * Turns outgoing messages into JSON through one shared Gson instance that the static constructor
 * configures once. The serializers registered there take over for board, card, tile, resource,
 * rule, date and update types, so fields of those types are written in a compact custom shape
 * instead of Gson's default field-by-field form. Several serializers hand nested values back to
 * the context, which routes each one to its registered serializer again. ToTree converts loosely
 * typed wire dictionaries and lists from the gameplay layer into Gson trees and falls back to the
 * shared instance for anything else. Encode calls PreSerialize on the message before writing it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.google.gson;
using com.google.gson.stream;
using com.google.gson.annotations;
using platform.model.entity.card;
using platform.model.entity.deck;
using CallersBane.Gameplay;
using platform.util;
using platform.util.function;
using battle.rule;
using org.ocpsoft.pretty.time;
using Card = platform.model.entity.card.Card;
using CardType = platform.model.entity.card.CardType;
using DeckEntity = platform.model.entity.deck.DeckEntity;
using DescBuilder = platform.model.entity.card.DescBuilder;
using Function = platform.util.function.Function;
using RuleFactory = battle.rule.RuleFactory;

namespace platform.message {
    public abstract class JsonMessageEncoder {
        /// <summary>
        /// Built once by the static constructor and reused by Encode, by ToTree's fallback branch
        /// and by the Gson() accessor.
        /// </summary>
        private static readonly Gson gson;
        private const string ColorKey = "color";
        private const string PositionKey = "position";

        /// <summary>
        /// Plain type adapters match only their exact registered type, so a subclass of Board would
        /// not use BoardSerializer; the two hierarchy adapters for the card types also cover
        /// subclasses. HTML escaping is off, so characters such as &lt; and &amp; reach the client
        /// unescaped.
        /// </summary>
        static JsonMessageEncoder() {
            GsonBuilder builder = new GsonBuilder();
            builder.DisableHtmlEscaping();
            builder.SetExclusionStrategies(new SkipInMessageStrategy());
            builder.RegisterTypeAdapter(typeof(java.util.GregorianCalendar), new CalendarSerializer());
            builder.RegisterTypeAdapter(typeof(Board), new BoardSerializer());
            builder.RegisterTypeAdapter(typeof(Tile), new TileSerializer());
            builder.RegisterTypeAdapter(typeof(Idol), new IdolSerializer());
            builder.RegisterTypeAdapter(typeof(Unit), new UnitSerializer());
            builder.RegisterTypeAdapter(typeof(Position), new PositionSerializer());
            builder.RegisterTypeAdapter(typeof(Resources), new ResourcesSerializer());
            builder.RegisterTypeHierarchyAdapter(typeof(Card), new CardSerializer());
            builder.RegisterTypeHierarchyAdapter(typeof(CallersBane.Gameplay.Card), new GameplayCardSerializer());
            builder.RegisterTypeAdapter(typeof(CardType.Tags), new TagsSerializer());
            builder.RegisterTypeAdapter(typeof(CardType.AbilitiesPlaceholder), new AbilitiesPlaceholderSerializer());
            builder.RegisterTypeAdapter(typeof(CardType.TargetAreaPlaceholder), new TargetAreaPlaceholderSerializer());
            builder.RegisterTypeAdapter(typeof(CardType.PassiveRulesPlaceholder), new PassiveRulesPlaceholderSerializer());
            builder.RegisterTypeAdapter(typeof(TileSet), new TileCollectionSerializer());
            builder.RegisterTypeAdapter(typeof(PlayerColor), new ColorSerializer());
            builder.RegisterTypeAdapter(typeof(DamageType), new DamageTypeSerializer());
            builder.RegisterTypeAdapter(typeof(ICollection<DeckEntity>), new DeckCollectionSerializer());
            builder.RegisterTypeAdapter(typeof(List<Effect>), new EffectListSerializer());
            builder.RegisterTypeAdapter(typeof(EnchantmentInfo), new EnchantmentInfoSerializer());
            builder.RegisterTypeAdapter(typeof(global::battle.update.GameplayUpdate), new GameplayUpdateSerializer());
            gson = builder.Create();
        }

        /// <summary>
        /// Delegates to the update's own wire form. ToWire must return a Dictionary&lt;string,
        /// object&gt;, or the cast throws InvalidCastException.
        /// </summary>
        internal class GameplayUpdateSerializer : JsonSerializer<global::battle.update.GameplayUpdate> {
            public JsonElement Serialize(global::battle.update.GameplayUpdate src, Type typeOfSrc, JsonSerializationContext context) {
                return ToTree((Dictionary<string, object>) src.update.ToWire());
            }
        }

        /// <summary>
        /// Emits an array of {displayName, description} objects, one for each passive rule of the
        /// card type, and skips rules that are not passive. A rule name with no matching
        /// RuleDescEntity aborts the whole encoding with InternalError. When no passive rule
        /// remains the result is JsonNull, which Gson without serializeNulls leaves out of the
        /// enclosing object.
        /// </summary>
        internal class PassiveRulesPlaceholderSerializer : JsonSerializer<CardType.PassiveRulesPlaceholder> {
            public JsonElement Serialize(CardType.PassiveRulesPlaceholder src, Type typeOfSrc, JsonSerializationContext context) {
                JsonArray array = new JsonArray();

                foreach (Function rule in src.ct.GetRules()) {
                    RuleDescEntity ruleEntity = RuleDescEntity.FindByName(rule.name);

                    if (ruleEntity == null) {
                        throw new java.lang.InternalError("Missing rule for " + rule.name);
                    }

                    if (!ruleEntity.isPassive) {
                        continue;
                    }

                    JsonObject jsonRuleDesc = new JsonObject();
                    // The builder is bound to this rule and card type, so placeholders in the
                    // stored display name and description are filled with this card's values.
                    DescBuilder descBuilder = new DescBuilder().Rule(rule).CardType(src.ct);
                    jsonRuleDesc.AddProperty("displayName", descBuilder.Replace(ruleEntity.DisplayName()));
                    jsonRuleDesc.AddProperty("description", descBuilder.Replace(ruleEntity.description));
                    array.Add(jsonRuleDesc);
                }

                return array.Size() > 0 ? array : JsonNull.INSTANCE;
            }
        }

        /// <summary>
        /// Reports the card type's target area as a string. It tries an attack rule stub first and
        /// a spell rule stub only when there is no attack rule; a card type with neither gets
        /// JsonNull.
        /// </summary>
        internal class TargetAreaPlaceholderSerializer : JsonSerializer<CardType.TargetAreaPlaceholder> {
            public JsonElement Serialize(CardType.TargetAreaPlaceholder src, Type typeOfSrc, JsonSerializationContext context) {
                AttackRule attackRule = RuleFactory.CreateAttackRuleStubFor(src.ct);

                if (attackRule != null) {
                    return new JsonPrimitive(attackRule.GetTargetArea().ToString());
                }

                SpellRule spellRule = RuleFactory.CreateSpellRuleStubFor(src.ct);

                if (spellRule != null) {
                    return new JsonPrimitive(spellRule.GetTargetArea().ToString());
                }

                return JsonNull.INSTANCE;
            }
        }

        /// <summary>
        /// Emits one object for each ability rule stub, with its id, name, description and cost.
        /// The cost goes back through the context, so any serializer registered for its type
        /// applies. A card type with no abilities gets JsonNull rather than an empty array.
        /// </summary>
        internal class AbilitiesPlaceholderSerializer : JsonSerializer<CardType.AbilitiesPlaceholder> {
            public JsonElement Serialize(CardType.AbilitiesPlaceholder src, Type typeOfSrc, JsonSerializationContext context) {
                JsonArray array = new JsonArray();

                foreach (AbilityRule rule in RuleFactory.CreateAbilityRuleStubsFor(src.ct)) {
                    JsonObject jsonRule = new JsonObject();
                    jsonRule.AddProperty("id", rule.Id());
                    jsonRule.AddProperty("name", rule.DisplayName());
                    jsonRule.AddProperty("description", rule.DisplayDescription());
                    jsonRule.Add("cost", context.Serialize(rule.Cost()));
                    array.Add(jsonRule);
                }

                return array.Size() > 0 ? array : JsonNull.INSTANCE;
            }
        }

        internal class TagsSerializer : JsonSerializer<CardType.Tags> {
            public JsonElement Serialize(CardType.Tags src, Type typeOfSrc, JsonSerializationContext context) {
                // Tags are written as a JSON object built from the map that ToMap returns.
                return context.Serialize(src.ToMap());
            }
        }

        internal class DamageTypeSerializer : JsonSerializer<DamageType> {
            public JsonElement Serialize(DamageType src, Type typeOfSrc, JsonSerializationContext context) {
                // Collapses every damage type into one of three client-visible categories,
                // physical taking priority over terminal; anything neither physical nor terminal
                // is sent as MAGICAL.
                src =
                    DamageTypes.IsPhysical(src)
                        ? DamageType.COMBAT
                        : DamageTypes.IsTerminal(src)
                            ? DamageType.TERMINAL
                            : DamageType.MAGICAL;
                return new JsonPrimitive(src.ToString());
            }
        }

        /// <summary>
        /// A unit is written as its card, which the context routes through the card serializers,
        /// plus its current ap, ac and hp. BoardSerializer casts this result to JsonObject and adds
        /// keys to it, so it has to stay an object.
        /// </summary>
        internal class UnitSerializer : JsonSerializer<Unit> {
            public JsonElement Serialize(Unit src, Type typeOfSrc, JsonSerializationContext context) {
                JsonObject unit = new JsonObject();
                unit.Add("card", context.Serialize(src.Card));
                unit.AddProperty("ap", src.Ap());
                unit.AddProperty("ac", src.Ac());
                unit.AddProperty("hp", src.Hp());
                return unit;
            }
        }

        internal class IdolSerializer : JsonSerializer<Idol> {
            public JsonElement Serialize(Idol src, Type typeOfSrc, JsonSerializationContext context) {
                JsonObject idol = new JsonObject();
                // The color is the lowercase name from ColorName.
                idol.AddProperty(JsonMessageEncoder.ColorKey, ColorName(src.Color));
                idol.AddProperty(JsonMessageEncoder.PositionKey, src.Position);
                idol.AddProperty("hp", src.Hp);
                idol.AddProperty("maxHp", src.MaxHp);
                return idol;
            }
        }

        internal class TileSerializer : JsonSerializer<Tile> {
            public JsonElement Serialize(Tile src, Type typeOfSrc, JsonSerializationContext context) {
                JsonObject tile = new JsonObject();
                tile.AddProperty(JsonMessageEncoder.ColorKey, ColorName(src.Color));
                // The position is written in its ToString form through concatenation, unlike
                // TileCollectionSerializer, which sends the position through PositionSerializer.
                tile.AddProperty(JsonMessageEncoder.PositionKey, "" + src.Position);
                return tile;
            }
        }

        /// <summary>
        /// A board holds its owner's color, a tiles array with one entry for each occupied tile,
        /// and idols as a bare array of hit points in the order of board.Idols, without idol color
        /// or position. For example, idols with hp 10, 7 and 0 become [10,7,0].
        /// </summary>
        internal class BoardSerializer : JsonSerializer<Board> {
            public JsonElement Serialize(Board board, Type typeOfSrc, JsonSerializationContext context) {
                JsonObject json = new JsonObject();
                json.AddProperty(JsonMessageEncoder.ColorKey, ColorName(board.Color));
                JsonArray tiles = new JsonArray();

                // Each entry is the unit's own JSON with the unit's tile position added. The buffs
                // key appears only when the unit has at least one enchantment, so a missing key
                // means no buffs.
                foreach (Tile tile in board.Occupied()) {
                    Unit unit = tile.Unit;
                    JsonObject jsonUnit = (JsonObject) context.Serialize(unit);
                    jsonUnit.AddProperty(JsonMessageEncoder.PositionKey, "" + unit.Tile().Position);
                    List<EnchantmentInfo> enchantments = unit.EnchantmentInfos();

                    if (enchantments.Count != 0) {
                        jsonUnit.Add("buffs", context.Serialize(enchantments));
                    }

                    tiles.Add(jsonUnit);
                }

                json.Add("tiles", tiles);
                IReadOnlyList<Idol> idols = board.Idols;
                int[] hps = new int[idols.Count];

                for (int i = 0; i < idols.Count; i++) {
                    hps[i] = idols[i].Hp;
                }

                json.Add("idols", context.Serialize(hps));
                return json;
            }
        }

        internal class EnchantmentInfoSerializer : JsonSerializer<EnchantmentInfo> {
            public JsonElement Serialize(EnchantmentInfo src, Type typeOfSrc, JsonSerializationContext context) {
                JsonObject json = new JsonObject();
                json.AddProperty("name", src.Name);
                json.AddProperty("description", src.Description);
                // The type is sent in its ToString form through string concatenation.
                json.AddProperty("type", "" + src.Type);
                return json;
            }
        }

        /// <summary>
        /// Internal effects are filtered out. If every effect is internal or the list is empty, the
        /// result is JsonNull, which drops the field, rather than [].
        /// </summary>
        internal class EffectListSerializer : JsonSerializer<List<Effect>> {
            public JsonElement Serialize(List<Effect> src, Type typeOfSrc, JsonSerializationContext context) {
                JsonArray array = new JsonArray();

                foreach (Effect effect in src) {
                    if (!effect.IsInternal) {
                        array.Add(ToTree((Dictionary<string, object>) effect.ToWire()));
                    }
                }

                return array.Size() > 0 ? array : JsonNull.INSTANCE;
            }
        }

        /// <summary>
        /// Each deck becomes {name, cards}, where cards lists only the numeric card ids in GetCards
        /// order. Unlike the effect list, an empty collection still yields [].
        /// </summary>
        internal class DeckCollectionSerializer : JsonSerializer<ICollection<DeckEntity>> {
            public JsonElement Serialize(ICollection<DeckEntity> src, Type typeOfSrc,
                JsonSerializationContext context) {
                JsonArray array = new JsonArray();

                foreach (DeckEntity deck in src) {
                    JsonObject jsonDeck = new JsonObject();
                    jsonDeck.AddProperty("name", deck.Name());
                    JsonArray ids = new JsonArray();

                    foreach (Card card in deck.GetCards()) {
                        ids.Add(JsonPrimitive.OfNumber(card.Id().Value));
                    }

                    jsonDeck.Add("cards", ids);
                    array.Add(jsonDeck);
                }

                return array;
            }
        }

        /// <summary>
        /// Writes one property for each resource type in ResourceTypes.All, keyed by the type's
        /// ToString form, so the set of keys comes from ResourceTypes.All and not from what src
        /// contains.
        /// </summary>
        internal class ResourcesSerializer : JsonSerializer<Resources> {
            public JsonElement Serialize(Resources src, Type type, JsonSerializationContext ctx) {
                JsonObject tree = new JsonObject();

                foreach (ResourceType res in ResourceTypes.All) {
                    tree.AddProperty("" + res, src.Get(res));
                }

                return tree;
            }
        }

        internal class ColorSerializer : JsonSerializer<PlayerColor> {
            public JsonElement Serialize(PlayerColor color, Type type, JsonSerializationContext ctx) {
                return new JsonPrimitive(ColorName(color));
            }
        }

        internal class PositionSerializer : JsonSerializer<Position> {
            public JsonElement Serialize(Position src, Type type, JsonSerializationContext ctx) {
                // A position with Row 2 and Column 5 becomes the string "2,5".
                return new JsonPrimitive(src.Row + "," + src.Column);
            }
        }

        /// <summary>
        /// Each tile becomes {color, position}, and the position goes through the context and so
        /// through PositionSerializer.
        /// </summary>
        internal class TileCollectionSerializer : JsonSerializer<TileSet> {
            public JsonElement Serialize(TileSet src, Type type, JsonSerializationContext ctx) {
                JsonArray array = new JsonArray();

                foreach (Tile tile in src) {
                    JsonObject element = new JsonObject();
                    element.AddProperty(JsonMessageEncoder.ColorKey, ColorName(tile.Color));
                    element.Add(JsonMessageEncoder.PositionKey, ctx.Serialize(tile.Position));
                    array.Add(element);
                }

                return array;
            }
        }

        /// <summary>
        /// Writes the same five keys as GameplayCardSerializer, so platform cards and gameplay
        /// cards have the same shape on the wire.
        /// </summary>
        internal class CardSerializer : JsonSerializer<Card> {
            public JsonElement Serialize(Card src, Type type, JsonSerializationContext ctx) {
                JsonObject json = new JsonObject();
                json.AddProperty("id", src.Id());
                json.AddProperty("typeId", src.type.Id());
                json.AddProperty("tradable", src.tradable);
                json.AddProperty("isToken", src.IsToken());
                json.AddProperty("level", (int) src.level);
                return json;
            }
        }

        internal class GameplayCardSerializer : JsonSerializer<CallersBane.Gameplay.Card> {
            /// <summary>
            /// Looks up Tradable once for the type, as a property if one exists and otherwise as a
            /// field; it is null when neither exists.
            /// </summary>
            private static readonly System.Reflection.MemberInfo Tradable = typeof(CallersBane.Gameplay.Card).GetProperty("Tradable") ?? (System.Reflection.MemberInfo) typeof(CallersBane.Gameplay.Card).GetField("Tradable");

            public JsonElement Serialize(CallersBane.Gameplay.Card src, Type type, JsonSerializationContext ctx) {
                JsonObject json = new JsonObject();
                json.AddProperty("id", src.WireId);
                json.AddProperty("typeId", src.Type.Id);
                System.Reflection.PropertyInfo prop = Tradable as System.Reflection.PropertyInfo;
                // Reads Tradable through whichever member was found, and reports the card as
                // tradable when there is no such member. The cast requires the member to hold a
                // bool.
                bool tradable = prop != null ? (bool) prop.GetValue(src, null)
                    : Tradable is System.Reflection.FieldInfo ? (bool) ((System.Reflection.FieldInfo) Tradable).GetValue(src)
                    : true;
                json.AddProperty("tradable", tradable);
                json.AddProperty("isToken", src.IsToken());
                json.AddProperty("level", (int) src.Level);
                return json;
            }
        }

        /// <summary>
        /// Registered for GregorianCalendar only. The date becomes a PrettyTime relative phrase
        /// measured from the moment of encoding, not an absolute timestamp.
        /// </summary>
        internal class CalendarSerializer : JsonSerializer<java.util.Calendar> {
            public JsonElement Serialize(java.util.Calendar c, Type type, JsonSerializationContext ctx) {
                PrettyTime fmt = new PrettyTime();
                return new JsonPrimitive(fmt.Format(c.GetTime()));
            }
        }

        private class SkipInMessageStrategy : ExclusionStrategy {
            public bool ShouldSkipField(FieldAttributes f) {
                // Expose takes precedence over SkipInMessage when present
                ExposeAttribute serializeAnnot = f.GetAnnotation<ExposeAttribute>();

                if (serializeAnnot != null) {
                    return !serializeAnnot.serialize;
                }

                // Without Expose, a field is excluded only when it carries SkipInMessage.
                return f.GetAnnotation<SkipInMessageAttribute>() != null;
            }

            /// <summary>
            /// This strategy never excludes a whole type.
            /// </summary>
            public bool ShouldSkipClass(Type clazz) {
                return false;
            }
        }

        /// <summary>
        /// Any color other than WHITE maps to "black".
        /// </summary>
        private static string ColorName(PlayerColor c) {
            return c == PlayerColor.WHITE ? "white" : "black";
        }

        /// <summary>
        /// The checks run in order, and the order matters. Strings and dictionaries are also
        /// enumerable, so they have to match before the IEnumerable branch; otherwise a string
        /// would become an array of characters and a dictionary an array of pairs. Numbers become
        /// primitives, and anything else goes through the shared Gson so the registered serializers
        /// still apply. For example, a dictionary with "hp" mapped to 3 and "tags" mapped to a list
        /// holding "a" gives {"hp":3,"tags":["a"]}.
        /// </summary>
        public static JsonElement ToTree(object o) {
            return o == null ? (JsonElement) JsonNull.INSTANCE
                : o is JsonElement ? (JsonElement) o
                : o is string ? new JsonPrimitive((string) o)
                : o is bool ? new JsonPrimitive((bool) o)
                : o is char ? new JsonPrimitive((char) o)
                : o is IDictionary<string, object> ? TreeFromDict((IDictionary<string, object>) o)
                : o is IDictionary ? TreeFromDict((IDictionary) o)
                : o is Enum ? new JsonPrimitive(o.ToString())
                : o is IEnumerable ? TreeFromCollection((System.Collections.IEnumerable) o)
                : JsonPrimitive.IsNumberType(o) ? new JsonPrimitive(o)
                : gson.ToJsonTree(o);
        }

        private static JsonObject TreeFromDict(IDictionary<string, object> obj) {
            JsonObject tree = new JsonObject();

            foreach (KeyValuePair<string, object> entry in obj) {
                tree.Add(entry.Key, ToTree(entry.Value));
            }

            return tree;
        }

        /// <summary>
        /// Keys of a non-generic dictionary are turned into their string form with JString.ValueOf,
        /// and each value goes through ToTree.
        /// </summary>
        private static JsonObject TreeFromDict(IDictionary obj) {
            JsonObject tree = new JsonObject();

            foreach (DictionaryEntry entry in obj) {
                tree.Add(java.lang.JString.ValueOf(entry.Key), ToTree(entry.Value));
            }

            return tree;
        }

        /// <summary>
        /// Elements keep the enumeration order of obj, and each one goes through ToTree.
        /// </summary>
        private static JsonArray TreeFromCollection(System.Collections.IEnumerable obj) {
            JsonArray tree = new JsonArray();

            foreach (object element in obj) {
                tree.Add(ToTree(element));
            }

            return tree;
        }

        /// <summary>
        /// PreSerialize runs first so that the fields it sets, such as the message name, are
        /// present. Passing the runtime type makes Gson include the subclass's fields and not only
        /// those declared on Message.
        /// </summary>
        public static string Encode(Message msg) {
            msg.PreSerialize();
            return gson.ToJson(msg, msg.GetType());
        }

        /// <summary>
        /// Does the same as the overload above but writes to the given writer instead of returning
        /// a string.
        /// </summary>
        public static void Encode(Message msg, JsonWriter writer) {
            msg.PreSerialize();
            gson.ToJson(msg, msg.GetType(), writer);
        }

        /// <summary>
        /// Exposes the shared configured instance so that callers get the same adapters and
        /// exclusion strategy.
        /// </summary>
        public static Gson Gson() {
            return gson;
        }
    }
}
