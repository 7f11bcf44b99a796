/*
 * Card definition read from card_types, immutable and kept in a read-only cache. Init turns the
 * raw columns into usable state once after loading. The comma list becomes the subTypes set and
 * the tag text becomes Tags. The gameplay cost table may replace the stored costs, the rules text
 * is parsed into Functions, and a description is built from those rules. Tags must be built before
 * rules, because a missing-rule failure is tolerated only on cards tagged "indev". The static
 * constructor creates the dao and registers in-process handlers for the named queries; AllPublic
 * is served from CardTypeCache.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using battle.setup;
using java.lang;
using java.util;
using javax.persistence;
using org.hibernate.annotations;
using CallersBane.Gameplay;
using platform.message;
using platform.util;
using platform.util.function;
using Function = platform.util.function.Function;
using FunctionParserUtil = platform.util.function.FunctionParserUtil;

namespace platform.model.entity.card
{
    [Entity]
    [Table("card_types")]
    [NamedQuery("CardType.byName",
        "SELECT ct FROM CardType ct WHERE ct.name = ?")]
    [NamedQuery("CardType.allPublic",
        "SELECT ct FROM CardType ct WHERE public=1")]
    [NamedQuery("CardType.byAnimationBundleId",
        "SELECT ct FROM CardType ct WHERE animationBundle = ?")]
    [NamedQuery("CardType.byCardImageId",
        "SELECT ct FROM CardType ct WHERE cardImage = ? OR animationPreviewImage = ?")]
    [Immutable]
    [Cache(CacheConcurrencyStrategy.READ_ONLY, region = "Eternal")]
    public sealed class CardType : BaseEntity<short?>
    {
        // ------------------------------------------------------------------------
        // Constant values and Enum classes for CardType
        // ------------------------------------------------------------------------

        public enum Kind
        {
            SPELL, ENCHANTMENT, CREATURE, STRUCTURE
        }

        public enum SubType
        {
            // Magic types
            Abjuration, Conjuration, Destruction, Displacement, Evocation, Exhilaration, Vitalisation,

            // Structure
            Artillery, Forge, Memorial, Totem, Wall,

            // Creature
            Arcane, Automaton, Elder, Beast, Mystic, Gravelock, Human, Kinfolk, Knight, Masked, Mercenary, Rebel, Reaver, Soldier, Tribesman, Undead, Warden, Warrior,

            // Minor types
            Anima, Bear, Bunny, Moose, Rat, Wolf,

            // Informational types
            Vaettr,

            // Scripted types
            Removal, Lingering, Cat, Incursion, Underfoot,
        }

        /// <summary>
        /// Keys are lowercased when built from text, but Has and the getters look the tag up
        /// unchanged, so lookups match only lowercase names.
        /// </summary>
        public class Tags
        {
            readonly JavaHashMap<string, object> tags = new JavaHashMap<string, object>();

            internal Tags()
            {
            }

            /// <summary>
            /// Keys are lowercased here, so two keys that differ only in case, such as "AP" and
            /// "ap", throw InvalidOperationException instead of one overwriting the other.
            /// </summary>
            private Tags(JavaHashMap<string, object> map)
            {
                foreach (var entry in map)
                {
                    var key = entry.Key.ToLowerInvariant();
                    if (tags.ContainsKey(key))
                        throw new InvalidOperationException("Duplicated Tags key: " + entry.Key);
                    tags.Put(key, entry.Value);
                }
            }

            public bool Has(string tag)
            {
                return tags.ContainsKey(tag);
            }

            public int GetInt(string tag)
            {
                var value = tags.Get(tag);
                // Float values are truncated toward zero, so 3.7 gives 3. Anything else goes
                // through Convert.ToInt32: a bare flag stored as true gives 1, and non-numeric
                // text throws FormatException.
                return value is float ? (int)(float)value : Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }

            public string GetString(string tag)
            {
                return JString.ValueOf(tags.Get(tag));
            }

            public string GetString(string tag, string defaultValue)
            {
                var o = tags.Get(tag);
                // The default is used only when the key is missing or maps to null; a present
                // value is converted even if it is a flag.
                return o != null ? JString.ValueOf(o) : defaultValue;
            }

            public JavaHashMap<string, object> ToMap()
            {
                return new JavaHashMap<string, object>(tags);
            }

            /// <summary>
            /// Tries, in order: true or false in any case as a bool, then an int, then a float, and
            /// otherwise keeps the text. So "TRUE" gives true, "5" gives 5, "1.5" gives 1.5f and
            /// "Magic2" stays a string.
            /// </summary>
            private static object ConvertToPrimitiveOrString(string s)
            {
                var sl = s.ToLowerInvariant();
                if (sl.Equals("true") || sl.Equals("false"))
                {
                    return sl.Equals("true");
                }
                try
                {
                    return JavaNumbers.ParseInt(s);
                }
                catch (NumberFormatException)
                {
                    try
                    {
                        return JavaNumbers.ParseFloat(s);
                    }
                    catch (NumberFormatException)
                    {
                        return s;
                    }
                }
            }

            /// <summary>
            /// Each newline-separated line is one entry, split at the first "=" only so that a
            /// value may itself contain "=". Key and value are trimmed. A line with no "=" becomes
            /// a flag set to true, and a line whose key trims to empty is skipped. From the example
            /// above, "spell-location = Magic2" gives the string "Magic2", "begin-turn" gives true
            /// and "ap = 5" gives the int 5.
            /// </summary>
            public static Tags FromString(string s)
            {
                var res = new JavaHashMap<string, object>();
                foreach (var line in JString.Split(s, "\n"))
                {
                    var kv = JString.Split(line, "=", 2);
                    var key = JString.Trim(kv[0]);
                    // ignore empty name
                    if (key.Length == 0) continue;
                    if (kv.Length == 1)
                        res.Put(key, true);
                    else
                        res.Put(key, ConvertToPrimitiveOrString(JString.Trim(kv[1])));
                }
                return new Tags(res);
            }
        }

        public class TargetAreaPlaceholder
        {
            public readonly CardType ct;
            public TargetAreaPlaceholder(CardType ct)
            {
                this.ct = ct;
            }
        }

        public class PassiveRulesPlaceholder
        {
            public readonly CardType ct;
            public PassiveRulesPlaceholder(CardType ct)
            {
                this.ct = ct;
            }
        }

        public class AbilitiesPlaceholder
        {
            public readonly CardType ct;
            public AbilitiesPlaceholder(CardType ct)
            {
                this.ct = ct;
            }
        }

        // ------------------------------------------------------------------------
        // Static fields
        // ------------------------------------------------------------------------
        private static Dao<CardType, short?> dao;

        // ------------------------------------------------------------------------
        // Basic information and rule settings
        // ------------------------------------------------------------------------
        [Id, GeneratedValue]
        private short? id;

        [Basic(optional = false)]
        public string name;

        [Transient]
        public string description;

        public string flavor;

        [Column("type")]
        private string subTypesStr;

        [Enumerated(EnumType.STRING)]
        public Kind kind;

        public int rarity;

        public int hp, ap, ac;

        [Column("cost_decay")]
        public int costDecay;
        [Column("cost_order")]
        public int costOrder;
        [Column("cost_growth")]
        public int costGrowth;
        [Column("cost_energy")]
        public int costEnergy;
        [Transient]
        public int costGeneric;

        /// <summary>
        /// The column name is quoted because SET is a reserved SQL word.
        /// </summary>
        [Column("`set`")]
        public int set;

        [Column("limited_weight")]
        public float limitedWeight;

        /// <summary>
        /// Raw rule text, left out of messages and of Gson serialization; Init parses it into
        /// rulesList.
        /// </summary>
        [SkipInMessage]
        [com.google.gson.annotations. Expose(serialize = false)]
        private string rules;

        /// <summary>
        /// Raw tag text, which Init parses into tags.
        /// </summary>
        [Column("tags")]
        [SkipInMessage]
        private string tagsStr;
        // ------------------------------------------------------------------------
        // Graphical assets
        // ------------------------------------------------------------------------
        [Column("card_image_id")]
        public long? cardImage;

        [Column("animation_preview_image_id")]
        public long? animationPreviewImage;

        [Column("animation_preview_info")]
        public string animationPreviewInfo;

        [Column("animation_bundle_id")]
        public long? animationBundle;

        /// <summary>
        /// The three placeholders only carry a back-reference to this card and are created for
        /// every instance by the parameterless constructor.
        /// </summary>
        [Transient]
        private AbilitiesPlaceholder abilities;

        [Transient]
        private TargetAreaPlaceholder targetArea;

        [Transient]
        private PassiveRulesPlaceholder passiveRules;

        // ------------------------------------------------------------------------
        // Other values
        // ------------------------------------------------------------------------
        [Column("public")]
        public bool available;

        static CardType()
        {
            dao = new Dao<CardType, short?>();
            // Registers lowercase text for Kind values, so CREATURE prints as "creature".
            JavaEnums.RegisterToString<Kind>(k => k.ToString().ToLowerInvariant());

            // Each handler reads positional parameters from p[1] upward, in the order the ? marks
            // appear in the JPQL above.
            NamedQueries.Register("CardType.byName", (em, p) =>
                em.Query<CardType>().Where(r => Sql.Eq(r["name"], p[1])).GetResultList()
            );
            // Public cards are those whose available column equals 1.
            NamedQueries.Register("CardType.allPublic", (em, p) =>
                em.Query<CardType>().Where(r => Sql.Eq(r["available"], 1L)).GetResultList()
            );
            NamedQueries.Register("CardType.byAnimationBundleId", (em, p) =>
                em.Query<CardType>().Where(r => Sql.Eq(r["animationBundle"], p[1])).GetResultList()
            );
            NamedQueries.Register("CardType.byCardImageId", (em, p) =>
                em.Query<CardType>()
                    .Where(r => Sql.Eq(r["cardImage"], p[1]) || Sql.Eq(r["animationPreviewImage"], p[2]))
                    .GetResultList()
            );
        }

        /// <summary>
        /// Filled by SplitType during Init, so it stays empty on an instance that was never loaded.
        /// </summary>
        [Transient]
        private EnumSet<SubType> subTypes = EnumSet<SubType>.NoneOf();

        [Transient]
        [SkipInMessage]
        private List<Function> rulesList = new List<Function>();

        /**
         * Tags (or 'flags') can replace enum type addition. There are some special properties specified by tags
         * such as 'spell-location'(only spell has this property)...
         *
         * E.g.)
         * spell-location = Magic2
         * begin-turn
         * ap = 5
         *
         */
        [Transient]
        public Tags tags = new Tags();

        public CardType()
        {
            abilities = new AbilitiesPlaceholder(this);
            targetArea = new TargetAreaPlaceholder(this);
            passiveRules = new PassiveRulesPlaceholder(this);
        }

        public CardType(short? id) : this()
        {
            this.id = id;
        }

        public override short? Id()
        {
            return id;
        }

        /// <summary>
        /// Builds a new Resources on each call from the four column costs plus costGeneric, which
        /// only the cost table sets.
        /// </summary>
        public Resources Cost()
        {
            return new Resources(costDecay, costOrder, costEnergy, costGrowth) {Generic = costGeneric};
        }

        public List<Function> GetRules()
        {
            return rulesList;
        }

        public bool IsUnit()
        {
            return IsCreature() || IsStructure();
        }

        public bool IsCreature()
        {
            return kind == Kind.CREATURE;
        }

        public bool IsStructure()
        {
            return kind == Kind.STRUCTURE;
        }

        public bool IsSpell()
        {
            return kind == Kind.SPELL;
        }

        public bool IsEnchantment()
        {
            return kind == Kind.ENCHANTMENT;
        }

        public bool IsSubType(SubType subType)
        {
            return subTypes.Contains(subType);
        }

        public EnumSet<SubType> SubTypes()
        {
            return subTypes.Clone();
        }

        // ------------------------------------------------------------------------
        // Life cycle callbacks
        // ------------------------------------------------------------------------
        [PostLoad]
        public void Init()
        {
            // Order matters here. BuildTagList must run before the try so that the catch can check
            // for "indev". BuildRulesList must run before BuildDescription, which walks rulesList.
            // SplitType adds to subTypes without clearing it, so calling Init twice on one
            // instance keeps the earlier entries.
            SplitType();
            BuildTagList();
            UseTableCost();
            // A RuleNotFoundException from parsing or describing rules is tolerated only for
            // "indev" cards, which end up with no rules and a fixed description; for any other
            // card it propagates out of Init.
            try
            {
                BuildRulesList();
                BuildDescription();
            }
            catch (RuleFactory.RuleNotFoundException ex)
            {
                // Ignore if this card is not implemented yet and tagged with 'indev'
                if (IsInDevelopment())
                {
                    LogUtil.game.Warn("Ignoring error because of in development tag: " + ex.Message);
                    rulesList = new List<Function>();
                    description = "Rules not loaded because of in development tag.";
                }
                else throw;
            }
        }

        public bool IsInDevelopment()
        {
            return tags.Has("indev");
        }

        /// <summary>
        /// When the gameplay cost table exists and lists this card's name, it replaces all four
        /// column costs and sets costGeneric; otherwise the stored costs stay and costGeneric keeps
        /// its default of 0.
        /// </summary>
        private void UseTableCost()
        {
            var costTable = GameplayCards.CostTable();
            if (costTable == null)
                return;
            var entry = costTable.Find(name);
            // card not found. Don't do anything
            if (entry == null) return;
            costDecay = entry.CostOf(ResourceType.DECAY);
            costOrder = entry.CostOf(ResourceType.ORDER);
            costEnergy = entry.CostOf(ResourceType.ENERGY);
            costGrowth = entry.CostOf(ResourceType.GROWTH);
            costGeneric = entry.GenericCost;
        }

        private void SplitType()
        {
            // Splits on commas without trimming and skips empty pieces, so "Human,,Knight" gives
            // {Human, Knight}; each piece must match a SubType name exactly as written.
            foreach (var subTypeStr in JString.Split(subTypesStr, ","))
                if (subTypeStr.Length != 0)
                    subTypes.Add(JavaEnums.ValueOf<SubType>(subTypeStr));
        }

        private void BuildDescription()
        {
            // Starts empty and appends sentences with AddToDescription. A creature with no
            // attack-phase rule stub opens with "${NAME} does not attack.", where ${NAME} is the
            // "name" tag or the card name.
            description = "";
            var descBuilder = new DescBuilder().CardType(this);
            if (IsCreature() && global::battle.rule.RuleFactory.CreateAttackPhaseRuleStubFor(this) == null)
                description = descBuilder.Replace("${NAME} does not attack.");
            foreach (var rule in rulesList)
            {
                // Move is skipped here because movement is described by the unit check below.
                if (rule.name.Equals("Move"))
                    continue;

                string desc;
                var ruleDesc = RuleDescEntity.FindByName(rule.name);
                // A rule with no row or no text still gets a visible placeholder sentence, while a
                // rule whose row is marked passive adds nothing.
                if (ruleDesc == null || ruleDesc.description == null)
                {
                    desc = "Missing description of card rule '" + rule.name + "'!";
                }
                else
                {
                    if (ruleDesc.isPassive) continue;
                    desc = ruleDesc.description;
                }
                description = AddToDescription(description, new DescBuilder().Rule(rule).CardType(this).Replace(desc));
            }
            if (IsUnit())
            {
                // Creatures are expected to have one move and structures none. The first Move
                // among the ability stubs gives the actual count, and no Move counts as 0. So a
                // structure whose Move allows 1 use gets "${NAME} has [${MOVE}] 1.", and a
                // creature with no Move gets a sentence with 0.
                var defaultMoves = IsCreature() ? 1 : 0;
                var maxMoves = 0;
                foreach (var rule in global::battle.rule.RuleFactory.CreateAbilityRuleStubsFor(this))
                {
                    if (rule is Move)
                    {
                        maxMoves = rule.GetMaxUsages();
                        break;
                    }
                }
                if (defaultMoves != maxMoves)
                {
                    var desc = descBuilder.Replace("${NAME} has [${MOVE}] " + maxMoves + ".");
                    description = AddToDescription(description, desc);
                }
            }
        }

        private static string AddToDescription(string description, string toAdd)
        {
            // Joins with one space and drops empty parts: ("", "A") gives "A" and ("A", "B") gives
            // "A B".
            if (description.Length == 0) return toAdd;
            if (toAdd.Length == 0) return description;
            return description + " " + toAdd;
        }

        private void BuildTagList()
        {
            // Without tag text, the empty Tags from the field initializer stays in place.
            if (tagsStr == null) return;
            tags = Tags.FromString(tagsStr);
        }
        private void BuildRulesList()
        {
            // Null or empty rule text gives an empty list without calling the parser.
            if (rules == null || rules.Length == 0)
            {
                rulesList = new List<Function>();
                return;
            }
            rulesList = FunctionParserUtil.Parse(rules);
        }

        public long? GetCardImageId()
        {
            return cardImage;
        }

        // ------------------------------------------------------------------------
        // Finder methods
        // ------------------------------------------------------------------------
        public static CardType Find(short? id)
        {
            return dao.FindById(id);
        }

        public static CardType FindByName(string name)
        {
            var ct = FindByNameNoThrow(name);
            // Unlike FindByNameNoThrow, a missing name throws InvalidOperationException that
            // includes the name.
            if (ct == null) throw new InvalidOperationException("There is no card type with name '" + name + "'");
            return ct;
        }

        public static CardType FindByNameNoThrow(string name)
        {
            return dao.FindOneByNamedQuery("CardType.byName", name);
        }

        public static List<CardType> All()
        {
            return dao.FindAll();
        }

        public static List<CardType> AllPublic()
        {
            // Served from CardTypeCache, which loaded the list once; AllPublicNoCache queries
            // every time.
            return CardTypeCache.AllPublic();
        }

        internal static List<CardType> AllPublicNoCache()
        {
            return dao.FindByNamedQuery("CardType.allPublic");
        }

        public static CardType FindByAnimationBundleId(long? animationBundleId)
        {
            return dao.FindOneByNamedQuery("CardType.byAnimationBundleId", animationBundleId);
        }

        public static CardType FindByCardImageId(long? cardImageId)
        {
            // The same id fills both parameters, so a card matches whether the id is its card
            // image or its animation preview image.
            return dao.FindOneByNamedQuery("CardType.byCardImageId", cardImageId, cardImageId);
        }

        public bool HasGraphics()
        {
            // Creatures and structures need a card image, a preview image and an animation bundle;
            // spells and enchantments need only the card image.
            return IsUnit() ? animationBundle != null && animationPreviewImage != null && cardImage != null : cardImage != null;
        }

        public ResourceType? Color()
        {
            // Returns the first resource type, in ResourceTypes.All order, that has a positive
            // cost, or null when none has one; Cost() is rebuilt on every iteration.
            foreach (var resourceType in ResourceTypes.All) {
                if (Cost().Get(resourceType) > 0) {
                    return resourceType;
                }
            }
            return null;
        }

        public override string ToString()
        {
            return name;
        }

        public void SetName(string name)
        {
            this.name = name;
        }

        public void SetKind(Kind kind)
        {
            this.kind = kind;
        }

        /// <summary>
        /// Setters only change fields. Only Init rebuilds subTypes from subTypesStr, so
        /// SetSubTypesStr alone does not change what IsSubType reports.
        /// </summary>
        public void SetSubTypesStr(string subTypesStr)
        {
            this.subTypesStr = subTypesStr;
        }
    }
}
