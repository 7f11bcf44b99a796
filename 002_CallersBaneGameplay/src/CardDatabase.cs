/*
 * Loads card definitions and rule descriptions from JSON into lookup tables and answers queries on
 * them. FromJson turns each row into a CardType, parsing its rules text into RuleSpec objects
 * through SplitTopLevel and ParseList and its tags text through ParseTags, then registers it by id
 * and by name. WithRuleDescriptions then adds per-rule display names and description templates.
 * Description combines a card type's rules with those templates through DescBuilder and caches the
 * text per type under a lock. CardType derives kind tests, cost and color from its stored fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay
{
    /// <summary>
    /// Holds the game's card definitions and gives them to players, game, etc.
    /// </summary>
    public sealed class CardDatabase
    {
        /// <summary>
        /// Both maps are filled only through Add, so a later type with the same id or the same name
        /// replaces the earlier entry in that map.
        /// </summary>
        private readonly Dictionary<int, CardType> byId = new Dictionary<int, CardType>();
        private readonly Dictionary<String, CardType> byName = new Dictionary<String, CardType>();
        /// <summary>
        /// Filled by WithRuleDescriptions and keyed by the rule name as it appears in
        /// RuleSpec.Name.
        /// </summary>
        private readonly Dictionary<string, string> ruleDisplayNames = new Dictionary<string, string>();
        private readonly Dictionary<string, RuleDesc> ruleDescs = new Dictionary<string, RuleDesc>();
        // Cache for card descriptions
        private readonly Dictionary<CardType, string> descriptions = new Dictionary<CardType, string>();

        /// <summary>
        /// A live view of the id map's values, so types added later show up in it.
        /// </summary>
        public IEnumerable<CardType> All
        {
            get { return byId.Values; }
        }

        public CardType ById(int id)
        {
            CardType ct;
            // Missing ids throw KeyNotFoundException here, while Find returns null for the same
            // case.
            if (!byId.TryGetValue(id, out ct))
                throw new KeyNotFoundException("Unknown card type " + id);
            return ct;
        }

        public CardType ByName(string name)
        {
            CardType ct;
            if (!byName.TryGetValue(name, out ct))
                throw new KeyNotFoundException("Unknown card " + name);
            return ct;
        }

        /// <summary>
        /// Looks up a card by name, like <see cref="FindByName(string)"/> but returning null instead of
        /// throwing when nothing matches. Tries an exact (case-sensitive) match first, then falls back
        /// to a case-insensitive one.
        /// </summary>
        public CardType FindByNameNoThrow(string name)
        {
            if (name == null)
                return null;
            CardType found;
            // The exact, case-sensitive dictionary lookup runs first; the scan below compares
            // every name with OrdinalIgnoreCase, so "goblin" can find a type stored as "Goblin".
            // If two names differ only by case, the one returned depends on the dictionary's
            // enumeration order.
            if (byName.TryGetValue(name, out found))
                return found;
            // try case-insensitive as last resort
            foreach (KeyValuePair<String, CardType> entry in byName)
            {
                if (string.Equals(entry.Key, name, StringComparison.OrdinalIgnoreCase))
                    return entry.Value;
            }
            return null;
        }

        public CardType FindByName(string name)
        {
            // Same lookup as FindByNameNoThrow, including the case-insensitive fallback, but an
            // unknown or null name throws InvalidOperationException.
            return FindByNameNoThrow(name)
                    ?? throw new System.InvalidOperationException("There is no card type with name '" + name + "'");
        }

        public CardType Find(int id)
        {
            CardType ct;
            return byId.TryGetValue(id, out ct) ? ct : null;
        }

        public string Description(CardType ct)
        {
            // Only the cache read and the cache write are locked. The text is built outside the
            // lock, and the indexer store further down overwrites any entry that is already there
            // instead of throwing.
            lock (descriptions)
            {
                if (descriptions.TryGetValue(ct, out string cached))
                    return cached;
            }
            string desc = "";
            // bob is built once for the card type and reused for the no-attack text and the Move
            // text; each rule gets its own builder so that the rule's arguments can take part in
            // its text.
            DescBuilder bob = new DescBuilder().CardType(ct);

            // Special case for "this unit does not attack":
            if (ct.IsCreature && RuleFactory.CreateRules<AttackPhaseRule>(ct.Rules, null).Count == 0)
                desc = bob.Replace("${NAME} does not attack.");

            foreach (RuleSpec rule in ct.Rules)
            {
                // Move is special, but shown in many different ways
                if ("Move" == rule.Name)
                    continue;

                String ruleDesc;
                RuleDesc rlDesc = FindRuleDesc(rule.Name);
                // A rule with no entry, or with an entry lacking a description, shows a visible
                // placeholder instead of being dropped. A passive rule with a description adds
                // nothing.
                if (rlDesc == null || rlDesc.Description == null)
                    ruleDesc = "Missing description of card rule '" + rule.Name + "'!";
                else
                {
                    if (rlDesc.IsPassive)
                        continue;
                    ruleDesc = rlDesc.Description;
                }

                desc = AddToDescription(desc, new DescBuilder().Rule(rule).CardType(ct).Replace(ruleDesc));
            }

            if (ct.IsUnit)
            {
                // A creature counts as moving once per turn by default and a structure as not
                // moving. The first Move ability's maximum overrides that; if there is none, the
                // value stays 0.
                int defaultMaxUsages = (ct.IsCreature ? 1 : 0);
                int actualMaxUsages = 0;
                foreach (AbilityRule ability in RuleFactory.CreateRules<AbilityRule>(ct.Rules, null))
                {
                    if (ability is Move)
                    {
                        actualMaxUsages = ability.GetMaxUsages();
                        break;
                    }
                }

                // Text is added only when the actual count differs from the default. For example,
                // a structure with a Move ability of 1 usage gives 0 against 1 and gets "has
                // [${MOVE}] 1." after replacement, while a creature with no Move gives 1 against 0
                // and gets a count of 0.
                if (defaultMaxUsages != actualMaxUsages)
                    desc = AddToDescription(desc, bob.Replace("${NAME} has [${MOVE}] " + actualMaxUsages + "."));
            }

            lock (descriptions)
            {
                descriptions[ct] = desc;              
            }

            return desc;
        }

        /// <summary>
        /// Joins two parts with one space and drops an empty side: ("", "A") gives "A", ("A", "")
        /// gives "A", and ("A", "B") gives "A B".
        /// </summary>
        private static string AddToDescription(string description, string toAdd)
        {
            if (description.Length == 0)
                return toAdd;
            if (toAdd.Length == 0)
                return description;
            return description + " " + toAdd;
        }

        public List<CardType> AllPublic()
        {
            return byId.Values.Where(t => t.Public).ToList();
        }

        public void Add(CardType t)
        {
            byId[t.Id] = t;
            byName[t.Name] = t;
        }

        public string RuleDisplayName(String ruleName)
        {
            string name;
            return ruleDisplayNames.TryGetValue(ruleName, out name) ? name : null;
        }

        public RuleDesc FindRuleDesc(String ruleName)
        {
            RuleDesc desc;
            return ruleDescs.TryGetValue(ruleName, out desc) ? desc : null;
        }

        public CardDatabase WithRuleDescriptions(string ruleDescsJson)
        {
            // The text must be a JSON array of objects. Each row needs a "name" key, or the
            // indexer throws; a repeated name overwrites the earlier row.
            var rows = (List<object>)Json.Parse(ruleDescsJson);
            foreach (Dictionary<string, object> row in rows)
            {
                object dn = null, d = null, pa = null;
                ruleDisplayNames[(string)row["name"]] = row.TryGetValue("displayName", out dn) ? dn as string : null;
                ruleDescs[(string)row["name"]] = new RuleDesc((string)row["name"],
                        dn as string,
                        row.TryGetValue("description", out d) ? d as string : null,
                        row.TryGetValue("isPassive", out pa) && pa != null && Convert.ToInt64(pa) != 0);
            }
            // Returns the same instance so a call can be chained after FromJson.
            return this;
        }

        /// <summary>Parses <see cref="FromJson(string)"/> and also loads the rule-descriptions JSON.</summary>
        public static CardDatabase FromJson(string json, string ruleDescsJson)
        {
            var db = FromJson(json);
            // A null rule-descriptions text leaves the database without rule texts, so Description
            // will emit the placeholder for every non-Move rule.
            return ruleDescsJson == null ? db : db.WithRuleDescriptions(ruleDescsJson);
        }

        public static CardDatabase FromJson(string json)
        {
            CardDatabase db = new CardDatabase();
            var rows = (List<object>)Json.Parse(json);
            foreach (Dictionary<String, object> row in rows)
            {
                // Every key read with row[...] must be present in the row, even with a null value,
                // or KeyNotFoundException is thrown. The (int)(long) cast on "id" also requires
                // the parser to produce a long for that number.
                CardType t = new CardType()
                {
                    Id = (int)(long)row["id"],
                    Name = (string)row["name"],
                    Kind = (CardKind)Enum.Parse(typeof(CardKind), (String)row["kind"], ignoreCase: true),
                    SubTypes = ((string)row["type"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries),
                    SubTypeSet = new SortedSet<SubType>(
                            ((string)row["type"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => (SubType)Enum.Parse(typeof(SubType), x.Trim()))),
                    Ap = Int(row, "ap"),
                    Ac = Int(row, "ac"),
                    Hp = Int(row, "hp"),
                    CostDecay = Int(row, "cost_decay"),
                    CostOrder = Int(row, "cost_order"),
                    CostGrowth = Int(row, "cost_growth"),
                    CostEnergy = Int(row, "cost_energy"),
                    Rarity = Int(row, "rarity"),
                    Set = Int(row, "set"),
                    Public = Int(row, "public") == 1,
                    Rules = RuleSpec.ParseList((string)row["rules"]),
                    Tags = ParseTags((string)row["tags"]),
                    CardImageId = Long(row, "card_image_id"),
                    AnimationPreviewImageId = Long(row, "animation_preview_image_id"),
                    AnimationPreviewInfo = (string)row["animation_preview_info"],
                    AnimationBundleId = Long(row, "animation_bundle_id")
                };
                db.Add(t);
            }
            return db;
        }

        /// <summary>
        /// Reads one tag per line: the key is trimmed and lowercased, and a line without '='
        /// becomes "true". For example, "InDev\nset = 3" gives {"indev": "true", "set": "3"}. Lines
        /// with an empty key are skipped, and a repeated key keeps its last value.
        /// </summary>
        public static Dictionary<string, string> ParseTags(string tags)
        {
            var result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(tags))
                return result;
            foreach (string raw in tags.Split('\n'))
            {
                int eq = raw.IndexOf('=');
                string key = (eq < 0 ? raw : raw.Substring(0, eq)).Trim().ToLowerInvariant();
                if (key.Length > 0)
                    result[key] = eq < 0 ? "true" : raw.Substring(eq + 1).Trim();
            }
            return result;
        }

        /// <summary>
        /// A null JSON value becomes 0, so "public" is true only for an exact 1 and a missing cost
        /// counts as zero.
        /// </summary>
        private static int Int(Dictionary<string, object> r, string k) => r[k] == null ? 0 : Convert.ToInt32(r[k]);
        /// <summary>
        /// Unlike Int, a null value stays null instead of becoming 0.
        /// </summary>
        private static long? Long(Dictionary<string, object> r, string k) => r[k] == null ? (long?)null : Convert.ToInt64(r[k]);

        public List<CardType> SupportedUnits()
        {
            // Keeps public types that RuleFactory supports and sorts them by ascending id.
            return All.Where(t => t.Public && RuleFactory.Supports(t)).OrderBy(t => t.Id).ToList();
        }
    }

    /// <summary>One parsed rule expression (e.g. <c>"RangedStrike(1)"</c> becomes name "RangedStrike", arg "1").</summary>
    public sealed class RuleSpec
    {
        public readonly string Name;
        public readonly IReadOnlyList<string> Args;

        public RuleSpec(string name, IReadOnlyList<string> args) { Name = name; Args = args; }

        /// <summary>
        /// Returns fallback only when the index is past the last argument. A present argument must
        /// be an integer in invariant format, or int.Parse throws.
        /// </summary>
        public int IntArg(int i, int fallback)
        {
            if (Args.Count <= i) return fallback;
            return int.Parse(Args[i].Trim(), System.Globalization.CultureInfo.InvariantCulture);
        }

        public static List<RuleSpec> ParseList(string rules)
        {
            List<RuleSpec> r = new List<RuleSpec>();
            if (string.IsNullOrEmpty(rules)) return r;

            // Each top-level part is either a bare name or name(args). Arguments run from the
            // first '(' to the last ')' and are themselves split at top level, so
            // "Buff(Haste(1),2)" gives name "Buff" with args "Haste(1)" and "2".
            List<string> rs = SplitTopLevel(rules);
            foreach (var ru in rs)
            {
                var trimmed = ru.Trim();
                int idx = trimmed.IndexOf('(');
                if (idx < 0)
                    r.Add(new RuleSpec(trimmed, new string[0]));
                else
                {
                    if (idx == 0) throw new System.ArgumentException("A function needs a name.");

                    int end = trimmed.LastIndexOf(')');
                    var args = SplitTopLevel(trimmed.Substring(idx + 1, end - idx - 1));
                    r.Add(new RuleSpec(trimmed.Substring(0, idx), args));
                }
            }
            return r;
        }

        public static List<string> SplitTopLevel(string str)
        {
            List<string> result = new List<string>();
            // Tracks parenthesis depth. A part ends at a top-level ',' or ';' not preceded by a
            // backslash, or when a ')' closes depth back to 0. "A(1),B" therefore yields "A(1)"
            // and "B", and text directly after a closing ')' starts a new part.
            int openParens = 0;
            int beginIdx = 0;
            bool inEscape = false;
            int i = 0;
            for (; i < str.Length; i++)
            {
                char c = str[i];
                if (c == '(')
                {
                    openParens++;
                }
                else if (c == ')')
                {
                    if (--openParens == 0)
                    {
                        AddPart(result, str.Substring(beginIdx, i + 1 - beginIdx));
                        beginIdx = i + 1;
                    }
                }
                else if (openParens == 0 && !inEscape && (c == ',' || c == ';'))
                {
                    if (beginIdx != i)
                        AddPart(result, str.Substring(beginIdx, i - beginIdx).Replace("\\", ""));
                    beginIdx = i + 1;
                }
                // Only the character right after a backslash is escaped; the flag is recomputed
                // for every character.
                inEscape = (c == '\\');
            }
            // Any depth other than 0 at the end throws, whether a '(' or a ')' is unbalanced.
            if (openParens != 0) throw new System.ArgumentException("Invalid function (forgot to open/close a bracket?)");
            if (beginIdx < i)
                AddPart(result, str.Substring(beginIdx, i - beginIdx).Replace("\\", ""));
            return result;
        }

        private static void AddPart(List<string> parts, string s)
        {
            s = s.Trim();
            if (s.Length > 0) parts.Add(s);
        }

        /// <summary>
        /// Rebuilds the text with commas and no spaces, so it can differ from the parsed input in
        /// spacing and escapes.
        /// </summary>
        public override string ToString() => Args.Count == 0 ? Name : Name + "(" + string.Join(",", Args) + ")";
    }

    /// <summary>Definition of a card type, equivalent to a row in the card DB (plus some derived stuff).</summary>
    public sealed class CardType
    {
        public int Id;
        public string Name;
        public CardKind Kind;
        /// <summary>Sub types as strings, e.g. [ "HUMANOID", "UNDEAD" ].</summary>
        public string[] SubTypes = new string[0];
        public SortedSet<SubType> SubTypeSet = new SortedSet<SubType>();
        public int Ap, Ac, Hp;
        public int CostDecay, CostOrder, CostEnergy, CostGrowth, CostGeneric;
        public int Rarity;
        public int Set;
        public bool Public;
        /// <summary>Contains the different rules of the card.</summary>
        public List<RuleSpec> Rules = new List<RuleSpec>();
        public Dictionary<string, string> Tags = new Dictionary<string, string>();
        public long? CardImageId;
        public long? AnimationPreviewImageId;
        public string AnimationPreviewInfo;
        public long? AnimationBundleId;

        public bool IsCreature => Kind == CardKind.CREATURE;
        public bool IsStructure => Kind == CardKind.STRUCTURE;
        public bool IsUnit => IsCreature || IsStructure;
        public bool IsSpell => Kind == CardKind.SPELL;
        public bool IsEnchantment => Kind == CardKind.ENCHANTMENT;
        public bool IsInDevelopment => Tags.ContainsKey("indev");

        /// <summary>
        /// Generic is set after construction because the constructor takes only the four colored
        /// amounts, in the order decay, order, energy, growth.
        /// </summary>
        public Resources Cost() => new Resources(CostDecay, CostOrder, CostEnergy, CostGrowth) { Generic = CostGeneric };

        /// <summary>
        /// Returns the first type in ResourceTypes.All order with a positive cost, or null when
        /// none is positive.
        /// </summary>
        public ResourceType? Color()
        {
            Resources cost = Cost();
            foreach (ResourceType t in ResourceTypes.All)
                if (cost[t] > 0) return t;
            return null;
        }

        public bool IsSubType(SubType t) => SubTypeSet.Contains(t);

        public bool HasRule(string name) => Rules.Any(r => r.Name == name);

        public override string ToString() => Name;
    }
}
