/*
 * Reads content JSON files into card entries and merges them into copies of the base card_types
 * and rule_descs tables. Parse turns each JSON object into a ContentEntry, normalizing column
 * values and recording authoring errors and warnings in the shared Problems list. Apply then works
 * in a fixed order. It merges every entry's rule descriptions first, then builds each card's row
 * from an original card, a copyOf template or defaults, validates it, and keeps it only if no new
 * error was filed under that entry's source. Edited originals stay in place, and new cards are
 * appended in ascending id order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace CallersBane.Gameplay
{
    // ==================================================================
    // content/*.json turned into card_types / rule_descs rows.
    //
    // An extra card is more rows in those two tables, and a change to a
    // card is the row that already exists with fields replaced. The
    // overlay edits those rows before the card database is built from
    // them.
    // ==================================================================
    public sealed class ContentOverlay
    {
        /// Where new cards' ids start.
        public const int FirstContentId = 9000;

        /// The highest id a card may have.
        public const int MaxId = 32767;

        /// Tag key the overlay puts on the card rows it wrote.
        public const string ContentTag = "content";

        /// The card_types columns a card file may set, in header order.
        public static readonly string[] Columns =
        {
            "id", "name", "rules", "flavor", "kind", "type", "ap", "ac",
            "hp", "cost_decay", "cost_order", "cost_growth", "cost_energy",
            "rarity", "public", "set", "limited_weight", "tags",
            "card_image_id", "animation_preview_image_id",
            "animation_preview_info", "animation_bundle_id"
        };

        /// Columns stored as whole numbers: booleans as 0 and 1.
        static readonly HashSet<string> IntColumns = new HashSet<string> {
            "id", "ap", "ac", "hp", "cost_decay", "cost_order",
            "cost_growth", "cost_energy", "rarity", "public", "set"
        };

        /// Columns whose value is an asset id, or none.
        static readonly HashSet<string> IdColumns = new HashSet<string> {
            "card_image_id", "animation_preview_image_id", "animation_bundle_id"
        };

        /// Entry keys besides the columns.
        static readonly HashSet<string> MetaKeys = new HashSet<string> {
            "enabled", "modify", "copyOf", "ruleDescs", "keywords", "comment"
        };

        /// Keys of one ruleDescs entry.
        static readonly HashSet<string> RuleDescKeys = new HashSet<string> {
            "name", "displayName", "description", "isPassive", "tags"
        };

        /// <summary>
        /// One entry per parsed JSON object, in source order, kept even when disabled or in error;
        /// Apply sets Row on each entry whose row passes validation.
        /// </summary>
        public readonly List<ContentEntry> Entries = new List<ContentEntry>();
        /// <summary>
        /// Filled by both parsing and Apply, keyed by the source string ("path" or "path[i]");
        /// Apply counts errors per source to decide whether a row is kept.
        /// </summary>
        public readonly List<ContentProblem> Problems = new List<ContentProblem>();

        /// Authoring problems that mean "fix the file".
        public bool HasErrors { get { return Problems.Any(p => p.IsError); } }
        /// <summary>
        /// Lazy filter over Problems, so it reflects problems added after it is taken, such as
        /// those from a later Apply.
        /// </summary>
        public IEnumerable<ContentProblem> Errors { get { return Problems.Where(p => p.IsError); } }

        // ---------------------------------------------------------------
        public static ContentOverlay Empty()
        {
            // With no entries, Apply drops no rows and returns row-by-row copies of the base
            // tables.
            return new ContentOverlay();
        }

        /// Every *.json under `dir`, whatever it is called: one file holds
        /// an object per card, a folder holds files, and any name works.
        /// Files merge in path order.
        public static ContentOverlay FromDirectory(string dir)
        {
            // (relative path, file text) pairs; the path becomes the entry's source and the value
            // of its content tag.
            var files = new List<KeyValuePair<string, string>>();
            // A missing or empty directory yields an empty overlay rather than an error.
            if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
            {
                // Full path so that the prefix cut below lines up with the paths GetFiles returns,
                // which start with the path it was given.
                string basePath = Path.GetFullPath(dir);
                foreach (string file in Directory.GetFiles(basePath, "*.json", SearchOption.AllDirectories)
                             .OrderBy(f => f, StringComparer.Ordinal))
                {
                    // For example, base "C:\content" and file "C:\content\cards\a.json" give
                    // "cards/a.json", the same on any OS separator.
                    string rel = file.Substring(basePath.Length)
                        .TrimStart('\\', '/').Replace('\\', '/');
                    files.Add(new KeyValuePair<string, string>(
                        rel, File.ReadAllText(file)));
                }
            }
            // Parse sorts again by key, so the order here does not decide the merge order.
            return Parse(files);
        }

        /// Parse from (source, text) pairs: tests feed strings, the game
        /// feeds files. A file is an object with a card's fields, or an
        /// array of such objects.
        public static ContentOverlay Parse(IEnumerable<KeyValuePair<string, string>> files)
        {
            // Every problem from every file lands in this one overlay; one bad file does not stop
            // the others.
            var overlay = new ContentOverlay();
            // Ordinal order by source is the merge order: later sources win rule description
            // replacements, and earlier ones claim ids and names first.
            foreach (var file in files.OrderBy(f => f.Key, StringComparer.Ordinal))
            {
                object json;
                // A leading byte-order mark is stripped before parsing.
                try { json = Json.Parse(file.Value.TrimStart('\uFEFF')); }
                catch (Exception e)
                {
                    // The JSON reader's own errors do not say which file;
                    // this one does.
                    overlay.Error(file.Key, "not valid JSON: " + (e is FormatException
                        ? e.Message + LineOf(file.Value, e.Message)
                        : "the file ends too early (a missing \"}\", \"]\" or quote?)"));
                    // The broken file contributes no entries; parsing moves on to the next file.
                    continue;
                }
                // A top-level object is one card whose source is the bare path.
                var entry = json as Dictionary<string, object>;
                if (entry != null) { overlay.ParseEntry(file.Key, entry); continue; }
                var list = json as List<object>;
                if (list != null)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        var one = list[i] as Dictionary<string, object>;
                        // Array elements get the source "path[i]", for example "cards.json[2]", so
                        // each element's problems, error counts and content tag are separate.
                        if (one != null) overlay.ParseEntry(file.Key + "[" + i + "]", one);
                        else overlay.Error(file.Key + "[" + i + "]", "each card must be a JSON object");
                    }
                    continue;
                }
                // Top-level strings, numbers and null are rejected.
                overlay.Error(file.Key, "a content file holds a card (a JSON object) or an array of cards");
            }
            return overlay;
        }

        /// The JSON reader's errors carry the offending position: turn it
        /// into a line number, the place someone looks.
        static string LineOf(string text, string message)
        {
            // Takes the text after the last " at " as the character offset; for "Unexpected
            // character at 57." that is 57, with the trailing dot trimmed.
            int at = message.LastIndexOf(" at ", StringComparison.Ordinal);
            int offset;
            // No parsable offset means no line note is added at all.
            if (at < 0 || !int.TryParse(message.Substring(at + 4).Trim().TrimEnd('.'),
                    NumberStyles.Integer, CultureInfo.InvariantCulture, out offset))
                return "";
            int line = 1;
            for (int i = 0; i < Math.Min(offset, text.Length); i++)
                if (text[i] == '\n') line++;
            return " (line " + line + ")";
        }

        /// <summary>
        /// Each key is handled on its own. A FormatException on one key becomes an error naming
        /// that key, and the remaining keys are still read.
        /// </summary>
        void ParseEntry(string source, Dictionary<string, object> json)
        {
            var e = new ContentEntry { Source = source };
            foreach (var kv in json)
            {
                string key = kv.Key;
                object value = kv.Value;
                try
                {
                    switch (key)
                    {
                        // Only a JSON false disables a card; 0, "no" or null leave it enabled.
                        case "enabled": e.Enabled = !(value is bool) || (bool)value; break;
                        // Stored as the card name, or as "#<id>" when a number was given;
                        // BuildRow's lookup reads either form.
                        case "modify": e.Modify = Text(value); break;
                        case "copyOf": e.CopyOf = Text(value); break;
                        case "comment": break;
                        case "ruleDescs":
                            var rds = value as List<object>;
                            if (rds == null) throw new FormatException("must be an array of {\"name\", \"description\", ...}");
                            foreach (object o in rds)
                            {
                                var rd = o as Dictionary<string, object>;
                                object name;
                                // A rule description without a string "name" fails the whole
                                // ruleDescs key; descriptions already added from this array stay.
                                if (rd == null || !rd.TryGetValue("name", out name) || !(name is string))
                                    throw new FormatException("each rule description needs a \"name\"");
                                // Extra keys in a rule description are only warnings and are not
                                // copied.
                                foreach (string k in rd.Keys.Where(k => !RuleDescKeys.Contains(k)))
                                    Warning(source, "ruleDescs: unknown key \"" + k + "\" (known: "
                                        + string.Join(", ", RuleDescKeys) + ")");
                                object display, desc, passive, tags;
                                // Always all five keys, missing ones null. isPassive is 1 only for
                                // true or the integer 1, otherwise 0.
                                e.RuleDescs.Add(new Dictionary<string, object> {
                                    { "name", rd["name"] },
                                    { "displayName", rd.TryGetValue("displayName", out display) ? display : null },
                                    { "description", rd.TryGetValue("description", out desc) ? desc : null },
                                    { "isPassive", rd.TryGetValue("isPassive", out passive) && (Equals(passive, true) || Equals(passive, 1L)) ? 1L : 0L },
                                    { "tags", rd.TryGetValue("tags", out tags) ? tags : null }
                                });
                            }
                            break;
                        case "keywords":
                            var kws = value as Dictionary<string, object>;
                            // Every value must be a string; keys are copied one by one, so
                            // repeated words overwrite earlier ones.
                            if (kws == null || kws.Values.Any(v => !(v is string)))
                                throw new FormatException("must be an object of word -> explanation, such as {\"Incursion\": \"...\"}");
                            foreach (var p in kws) e.Keywords[p.Key] = (string)p.Value;
                            break;
                        default:
                            // An unknown key is filed directly as an error, with a suggestion if
                            // one matches. It does not throw, so it is not prefixed with the key
                            // twice.
                            if (Array.IndexOf(Columns, key) < 0)
                                Error(source, "unknown key \"" + key + "\"" + Suggest(key)
                                    + ". Card columns: " + string.Join(", ", Columns)
                                    + "; also " + string.Join(", ", MetaKeys));
                            else e.Fields[key] = Normalize(key, value);
                            break;
                    }
                }
                catch (FormatException fe) { Error(source, "\"" + key + "\": " + fe.Message); }
            }
            // The entry is kept even with errors; Apply builds and reports on it but keeps no row
            // from it.
            Entries.Add(e);
        }

        /// Offer the column a mistyped key probably meant.
        static string Suggest(string key)
        {
            // Normalizes case and separators, then takes the first column or meta key that
            // matches. Matches can ignore underscores ("cardimageid" to "card_image_id"), add a
            // "cost_" prefix ("growth" to "cost_growth") or add a plural s ("ruleDesc" to
            // "ruleDescs").
            string flat = key.ToLowerInvariant().Replace("-", "_").Replace(" ", "_");
            string hit = Columns.Concat(MetaKeys).FirstOrDefault(c =>
                string.Equals(c, flat, StringComparison.OrdinalIgnoreCase)
                || c.Replace("_", "") == flat.Replace("_", "")
                || c == "cost_" + flat || string.Equals(c, flat + "s", StringComparison.OrdinalIgnoreCase));
            return hit == null ? "" : " (did you mean \"" + hit + "\"?)";
        }

        /// A card reference: its name, or "#<id>" when given as a number.
        static string Text(object v)
        {
            // A string is kept as written. A whole-number value like 42 becomes "#42"; any other
            // type throws.
            string s = v as string;
            if (s != null) return s;
            long id;
            if (v is long) id = (long)v;
            else throw new FormatException("must be a card name or id");
            return "#" + id.ToString(CultureInfo.InvariantCulture);
        }

        /// One payload value as the column stores it: booleans as 0/1,
        /// whole numbers, the kind upper-cased, rules and sub types as
        /// comma-joined text, tags as "key" or "key=value" lines.
        static object Normalize(string column, object v)
        {
            // Integer columns accept whole numbers, booleans (true gives 1) and fractionless
            // doubles (3.0 gives 3); 3.5 throws.
            if (IntColumns.Contains(column))
            {
                if (v is long) return v;
                if (v is bool) return ((bool)v) ? 1L : 0L;
                if (v is double && ((double)v) == Math.Floor((double)v)) return (long)(double)v;
                throw new FormatException("must be a whole number");
            }
            if (IdColumns.Contains(column))
            {
                // Asset id columns accept only null or a whole number, which is stored unchanged.
                if (v == null || v is long) return v;
                throw new FormatException("must be an asset id (a number) or null");
            }
            switch (column)
            {
                case "limited_weight":
                    // limited_weight is always stored as a double, so 2 becomes 2.0.
                    if (v is long) return (double)(long)v;
                    if (v is double) return v;
                    throw new FormatException("must be a number");
                case "kind":
                    {
                        string s = v as string;
                        if (s == null) throw new FormatException("must be one of " + string.Join(", ", Enum.GetNames(typeof(CardKind))));
                        // Only trimmed and upper-cased here; whether the kind exists is checked
                        // later in ValidateRow.
                        return s.Trim().ToUpperInvariant();
                    }
                case "rules":
                case "type":
                    {
                        // Null becomes empty text. A string passes as written, while an array is
                        // trimmed per item and comma-joined, so [" Human", "Knight "] gives
                        // "Human,Knight".
                        if (v == null) return "";
                        string s = v as string;
                        if (s != null) return s;
                        var list = v as List<object>;
                        if (list != null && list.All(p => p is string))
                            return string.Join(",", list.Cast<string>().Select(p => p.Trim()));
                        throw new FormatException(column == "rules"
                            ? "must be a string (\"AttackForward,Move\") or an array of rule strings"
                            : "must be a string (\"Human,Knight\") or an array of sub types");
                    }
                case "tags":
                    {
                        // An object becomes one line per key: true gives the bare key, a string
                        // gives key=value, and anything else is JSON-written. {"token": true,
                        // "cost": 2} gives "token\ncost=2".
                        if (v == null) return "";
                        string s = v as string;
                        if (s != null) return s;
                        var dict = v as Dictionary<string, object>;
                        if (dict != null)
                            return string.Join("\n", dict.Select(kv => Equals(kv.Value, true) ? kv.Key
                                : kv.Key + "=" + (kv.Value is string ? (string)kv.Value : Json.Write(kv.Value))));
                        throw new FormatException("must be a string (\"key=value\" lines) or an object");
                    }
                default:
                    // The remaining text columns accept only a string or null.
                    if (v == null || v is string) return v;
                    throw new FormatException("must be a string");
            }
        }

        // ---------------------------------------------------------------
        /// The base card_types and rule_descs rows with the overlay
        /// applied: rows the overlay replaces are edited in place and new
        /// rows are appended. `includeDisabled` is for authoring tools
        /// (Entries keeps every card either way).
        public Result Apply(IList<Dictionary<string, object>> baseCards,
                            IList<Dictionary<string, object>> baseRuleDescs,
                            bool includeDisabled = false)
        {
            // Rows an earlier overlay wrote under an id a new card claims
            // again are dropped, so the new card takes their place.
            var reclaimed = new HashSet<long>(Entries.Where(e => e.IsNewCard
                && e.Fields.ContainsKey("id") && e.Fields["id"] is long)
                .Select(e => (long)e.Fields["id"]).Where(id => id >= FirstContentId));
            // Copies the base rows. It also drops rows carrying a content tag whose id, at or
            // above FirstContentId, is claimed again by a new-card entry, even a disabled one.
            // Re-applying to a table that already has a 9001 content row lets the entry take 9001
            // instead of colliding with an "original" card.
            var cards = baseCards.Where(r => !IsContentRow(r) ||
                    !reclaimed.Contains(Convert.ToInt64(r["id"], CultureInfo.InvariantCulture)))
                .Select(r => new Dictionary<string, object>(r)).ToList();
            // Maps id to index in cards; Convert accepts ids stored as long, double or numeric
            // text.
            var byId = new Dictionary<long, int>();
            for (int i = 0; i < cards.Count; i++)
                byId[Convert.ToInt64(cards[i]["id"], CultureInfo.InvariantCulture)] = i;
            // Snapshot of the ids present before any entry is applied. Modify may only target
            // these, and new cards may not reuse them.
            var originalIds = new HashSet<long>(byId.Keys);
            // Case-insensitive name to owner map, used in "already taken" messages; originals are
            // named "the original card".
            var names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var c in cards)
            {
                string n = c["name"] as string;
                if (n != null) names[n] = "the original card";
            }
            var rules = baseRuleDescs.Select(r => new Dictionary<string, object>(r)).ToList();
            var newRows = new List<Dictionary<string, object>>();
            var applied = new List<ContentEntry>();

            var claimedIds = new Dictionary<long, string>();
            // Rule descriptions are merged before any card row, so a card can rely on a
            // description from any file. A name match is case-insensitive and replaces the whole
            // row; with two files describing the same rule, the one later in source order stays.
            foreach (var e in Entries.Where(x => x.Enabled || includeDisabled))
            {
                foreach (var rd in e.RuleDescs)
                {
                    string name = (string)rd["name"];
                    if (!RuleFactory.IsKnown(name))
                        Warning(e.Source, "ruleDescs: there is no rule class \"" + name + "\" (Runtime/Core/Rules)");
                    int found = rules.FindIndex(r => string.Equals(r["name"] as string, name, StringComparison.OrdinalIgnoreCase));
                    if (found >= 0) rules[found] = rd; else rules.Add(rd);
                }
            }
            // The rule names that now have descriptions, case-insensitive, used by ValidateRow's
            // missing-description warning.
            var known = new HashSet<string>(rules.Select(r => (string)r["name"]),
                StringComparer.OrdinalIgnoreCase);

            // Every entry is built and validated, disabled ones included, so their problems are
            // reported and they still claim ids and names.
            foreach (var e in Entries)
            {
                // Errors for this source are counted before and after. BuildRow can file errors
                // such as a taken name and still return a row, and any increase means the row is
                // dropped.
                int before = Problems.Count(p => p.IsError && p.Source == e.Source);
                var row = BuildRow(e, cards, newRows, byId, originalIds, names, claimedIds);
                // A null row means BuildRow already filed why.
                if (row == null) continue;
                ValidateRow(e.Source, row, known);
                if (Problems.Count(p => p.IsError && p.Source == e.Source) > before) continue;
                // Row is set for passing disabled entries too, so authoring tools can inspect
                // them.
                e.Row = row;
                if (!(e.Enabled || includeDisabled)) continue;
                long id = Convert.ToInt64(row["id"], CultureInfo.InvariantCulture);
                // New cards wait in newRows. Other entries replace the row at their id's index,
                // which keeps the original table order.
                if (e.IsNewCard)
                    newRows.Add(row);
                else
                    cards[byId[id]] = row;
                applied.Add(e);
            }
            // New cards come after all originals, in ascending id regardless of file order.
            cards.AddRange(newRows.OrderBy(r => Convert.ToInt64(r["id"], CultureInfo.InvariantCulture)));
            return new Result { CardTypes = cards, RuleDescs = rules, Applied = applied };
        }

        /// The same, from base tables kept as JSON text.
        public Result Apply(string cardTypesJson, string ruleDescsJson, bool includeDisabled = false)
        {
            return Apply(Rows(cardTypesJson), Rows(ruleDescsJson), includeDisabled);
        }

        static List<Dictionary<string, object>> Rows(string json)
        {
            // Null or empty text is an empty table. Otherwise the text must be a JSON array of
            // objects, or the casts throw.
            return string.IsNullOrEmpty(json) ? new List<Dictionary<string, object>>()
                : ((List<object>)Json.Parse(json.TrimStart('\uFEFF'))).Cast<Dictionary<string, object>>().ToList();
        }

        Dictionary<string, object> BuildRow(ContentEntry e, List<Dictionary<string, object>> cards,
            List<Dictionary<string, object>> newRows, Dictionary<long, int> byId,
            HashSet<long> originalIds, Dictionary<string, string> names, Dictionary<long, string> claimedIds)
        {
            // "#<id>" looks in cards and then in new rows built so far; a name is matched
            // case-insensitively over both. A copyOf can only reach a new card from an entry
            // earlier in order.
            Func<string, Dictionary<string, object>> find = nameOrId =>
            {
                long id;
                if (nameOrId.StartsWith("#", StringComparison.Ordinal) && long.TryParse(nameOrId.Substring(1), out id))
                {
                    int i;
                    return byId.TryGetValue(id, out i) ? cards[i]
                        : newRows.FirstOrDefault(x => Equals(x["id"], id));
                }
                return cards.Concat(newRows).FirstOrDefault(ba =>
                    string.Equals(ba["name"] as string, nameOrId, StringComparison.OrdinalIgnoreCase));
            };

            Dictionary<string, object> row;
            if (e.Modify != null)
            {
                // Filed as an error, but processing continues as a modify, so later problems are
                // still reported.
                if (e.CopyOf != null) Error(e.Source, "use either \"modify\" (change an original card) or \"copyOf\" (a new card), not both");
                Dictionary<string, object> orig = find(e.Modify);
                // The target must be an original id; a new card found by name cannot be modified.
                if (orig == null || !originalIds.Contains(Convert.ToInt64(orig["id"], CultureInfo.InvariantCulture)))
                {
                    Error(e.Source, "\"modify\": there is no original card \"" + e.Modify + "\"");
                    return null;
                }
                object fid;
                // An "id" field is allowed only if it repeats the original's id.
                if (e.Fields.TryGetValue("id", out fid) && !Equals(fid, Convert.ToInt64(orig["id"], CultureInfo.InvariantCulture)))
                {
                    Error(e.Source, "\"modify\" keeps the card's id; a new card needs its own file without \"modify\"");
                    return null;
                }
                // The copy starts from the current row, so two modify entries on one card stack,
                // each seeing the earlier one's changes.
                row = new Dictionary<string, object>(orig);
                object nm;
                // A rename is checked against every registered name, case-insensitively; keeping
                // the same name in another case is not a rename.
                if (e.Fields.TryGetValue("name", out nm) && nm is string
                    && !string.Equals((string)nm, orig["name"] as string, StringComparison.OrdinalIgnoreCase))
                {
                    string taken;
                    if (names.TryGetValue((string)nm, out taken))
                        Error(e.Source, "name \"" + (string)nm + "\" is already taken by " + taken);
                }
            }
            else
            {
                if (e.CopyOf != null)
                {
                    Dictionary<string, object> template = find(e.CopyOf);
                    if (template == null)
                    {
                        Error(e.Source, "\"copyOf\": there is no card \"" + e.CopyOf + "\"");
                        return null;
                    }
                    // The template's own id, name and tags are copied too; the id and tags are
                    // always replaced below, and the name when the entry gives one.
                    row = new Dictionary<string, object>(template);
                }
                else row = NewRowDefaults();

                object idv;
                // An id is required even with copyOf, since the template's id would clash.
                if (!e.Fields.TryGetValue("id", out idv))
                {
                    Error(e.Source, "a new card needs an \"id\" (" + FirstContentId + " and up), or \"modify\" to change an original card");
                    return null;
                }
                else
                {
                    // Normalize guarantees a long here. Out-of-range ids are still checked for
                    // clashes so that all problems show at once.
                    long id = (long)idv;
                    if (id < 1 || id > MaxId)
                        Error(e.Source, "\"id\" " + id + " is out of range (1-" + MaxId + "; new cards use " + FirstContentId + " and up)");
                    // An original's id is never claimed. Otherwise the first source to use an id
                    // owns it, and a second source with 9001 is told "also used by cards/a.json".
                    if (originalIds.Contains(id))
                        Error(e.Source, "\"id\" " + id + " is the original card \"" + cards[byId[id]]["name"] + "\": pick a new id (" + FirstContentId + " and up), or use \"modify\": \"" + cards[byId[id]]["name"] + "\" to change that card");
                    else
                    {
                        string taken;
                        if (claimedIds.TryGetValue(id, out taken))
                            Error(e.Source, "\"id\" " + id + " is also used by " + taken);
                        else claimedIds[id] = e.Source;
                    }
                }
                object nmv;
                // Null, non-string or blank names fail; a valid name is registered as owned by
                // this source.
                if (!e.Fields.TryGetValue("name", out nmv) || !(nmv is string) || ((string)nmv).Trim().Length == 0)
                    Error(e.Source, "a new card needs a \"name\"");
                else
                {
                    string taken;
                    if (names.TryGetValue((string)nmv, out taken))
                        Error(e.Source, "name \"" + (string)nmv + "\" is already taken by " + taken);
                    else names[(string)nmv] = e.Source;
                }
                // Without copyOf, a new card's kind has no other source; the defaults leave it
                // null.
                if (e.CopyOf == null && !e.Fields.ContainsKey("kind"))
                    Error(e.Source, "a new card needs a \"kind\": " + string.Join(", ", Enum.GetNames(typeof(CardKind))));
            }

            // Every field the file set wins over the original or template values.
            foreach (var f in e.Fields) row[f.Key] = f.Value;
            // Every row the overlay writes, edited originals included, gets a content tag naming
            // its source. Edited originals keep ids below FirstContentId, so a later Apply never
            // drops them as reclaimed.
            row["tags"] = WithContentTag(row["tags"] as string, e.Source);
            return row;
        }

        /// card_types columns a new card gets when neither its file nor
        /// its copyOf template says otherwise.
        static Dictionary<string, object> NewRowDefaults()
        {
            // Integer columns default to 0 and other columns to null; a few are then given
            // playable or empty-text values.
            var row = new Dictionary<string, object>();
            foreach (string c in Columns)
                row[c] = IntColumns.Contains(c) ? (object)0L : null;
            row["public"] = 1L;
            row["set"] = 1L;
            row["limited_weight"] = 1.0;
            row["rules"] = "";
            row["type"] = "";
            row["flavor"] = "";
            row["tags"] = "";
            return row;
        }

        /// "content=<file path>" on the card's tags, replacing any earlier
        /// content tag: what tells the overlay's cards from the original
        /// ones.
        static string WithContentTag(string tags, string source)
        {
            // For example, "content=cards/b.json".
            string tag = ContentTag + "=" + source;
            // Existing content lines are removed so a copied template's tag does not survive. With
            // "token\ncontent=old.json" the result is "token\ncontent=cards/b.json"; null or empty
            // tags give the tag alone.
            string kept = string.Join("\n", (tags ?? "").Split('\n')
                .Where(t => !IsContentTagLine(t))).TrimEnd('\r', '\n');
            return kept.Length == 0 ? tag : kept + "\n" + tag;
        }

        static bool IsContentRow(Dictionary<string, object> row)
        {
            object t;
            // A row counts as overlay-written if any tags line starts with "content=".
            return row.TryGetValue("tags", out t) && t is string
                && ((string)t).Split('\n').Any(IsContentTagLine);
        }

        static bool IsContentTagLine(string line)
        {
            // A trailing '\r' is ignored so CRLF tag text matches; leading spaces are not.
            return line.TrimEnd('\r').StartsWith(ContentTag + "=", StringComparison.Ordinal);
        }

        /// Checks a row against what the card database and the game
        /// expect of a card: what the card cannot be played with is an
        /// error, everything else a warning.
        void ValidateRow(string source, Dictionary<string, object> row, HashSet<string> described)
        {
            string name = row["name"] as string ?? "?";
            long I(string c) { return Convert.ToInt64(row[c] ?? 0L, CultureInfo.InvariantCulture); }
            bool S(string c) { return I(c) > 0; }

            CardKind kind;
            // The kind is parsed ignoring case, and a numeric string that is not a member fails
            // IsDefined. Without a kind no other check makes sense, so validation stops.
            if (!Enum.TryParse(row["kind"] as string ?? "", true, out kind) || !Enum.IsDefined(typeof(CardKind), kind))
            {
                Error(source, "\"kind\" must be one of " + string.Join(", ", Enum.GetNames(typeof(CardKind))) + " (got \"" + row["kind"] + "\")");
                return;
            }
            // Sub types are matched case-sensitively after trimming; empty pieces such as the one
            // in "Human,,Knight" are skipped.
            foreach (string t in (row["type"] as string ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                SubType x;
                if (!Enum.TryParse(t.Trim(), false, out x))
                    Error(source, "\"type\": unknown sub type \"" + t.Trim() + "\" (known: " + string.Join(", ", Enum.GetNames(typeof(SubType))) + ")");
            }
            // Structures follow the creature rules for hp, countdown and placement.
            bool creature = kind == CardKind.CREATURE || kind == CardKind.STRUCTURE;
            if (creature)
            {
                if (I("hp") < 1) Error(source, "a " + kind.ToString().ToLowerInvariant() + " needs \"hp\" of 1 or more");
                // -1 is allowed: it means the unit never attacks by itself.
                if (I("ac") < -1) Error(source, "\"ac\" (countdown) is -1 (never attacks by itself) or more");
            }
            else
            {
                if (I("ap") != 0 || I("hp") != 0) Warning(source, "\"ap\" / \"hp\" only matter for creatures and structures");
            }
            // Costs 0,0,3,0 pass. 0,2,3,0 passes this check but has two positive costs, so the
            // next warning fires.
            if (I("cost_decay") + I("cost_order") + I("cost_growth") + I("cost_energy") == 0)
                Warning(source, "the card costs nothing (set one of cost_growth, cost_energy, cost_order, cost_decay)");
            if (new[] { "cost_decay", "cost_order", "cost_growth", "cost_energy" }.Count(S) > 1)
                Warning(source, "more than one resource cost: the original cards cost one resource (the first one counts as its color)");
            // Rarity outside 0 to 4 is an error.
            if (I("rarity") < 0 || I("rarity") > 4)
                Error(source, "\"rarity\" is 0 (common) to 2 (rare); 3-4 exist only for special cards");

            List<RuleSpec> ruleList;
            // If the rules text cannot be parsed, the per-rule checks below cannot run, so
            // validation ends here.
            try { ruleList = RuleSpec.ParseList(row["rules"] as string ?? ""); }
            catch (ArgumentException e) { Error(source, "\"rules\": " + e.Message); return; }

            // Counts targeted rules that decide where the card is played.
            int placements = 0;
            foreach (RuleSpec spec in ruleList)
            {
                // An unknown rule is an error; the other checks for it are skipped, but the
                // remaining rules are still checked.
                if (!RuleFactory.IsKnown(spec.Name)) { Error(source, "\"rules\": there is no rule class \"" + spec.Name + "\"" + SuggestRule(spec.Name) + ". Rules are C# classes in Runtime/Core/Rules (docs/ADDING-CONTENT.md: writing a rule)"); continue; }
                Type rt = RuleFactory.GetRuleClass(spec.Name);
                // A null result means no constructor matched the arguments. A constructor that
                // throws is reported with the inner exception's message, since reflection wraps
                // it.
                try { if (RuleFactory.CreateRule(spec) == null) Error(source, "\"rules\": no constructor of " + rt.Name + " takes (" + string.Join(", ", spec.Args) + ")" + ConstructorsOf(rt)); }
                catch (Exception e) { Error(source, "\"rules\": " + spec + " fails to construct: " + (e.InnerException ?? e).Message); }
                // On spells and enchantments every selectable-tile rule counts. On units, ability
                // and enchantment rules are excluded.
                if (typeof(SelectableTileRule).IsAssignableFrom(rt))
                {
                    // an ability or enchantment rule on a unit does not
                    // count as its placement rule.
                    if (!creature || !(typeof(AbilityRule).IsAssignableFrom(rt) || typeof(EnchantmentRule).IsAssignableFrom(rt)))
                    {
                        placements++;
                        if (kind == CardKind.SPELL && !typeof(SpellRule).IsAssignableFrom(rt))
                            Error(source, "a spell's targeted rule must be a SpellRule; " + rt.Name + " is not");
                        if (kind == CardKind.ENCHANTMENT && !typeof(EnchantmentRule).IsAssignableFrom(rt))
                            Error(source, "an enchantment's targeted rule must be an EnchantmentRule; " + rt.Name + " is not");
                    }
                }
                // a rule other than a trait with no rule_descs row shows
                // "Missing description" on the card.
                if (!described.Contains(spec.Name) && !typeof(Trait).IsAssignableFrom(rt))
                    Warning(source, "rule \"" + spec.Name + "\" has no description: add it under \"ruleDescs\" (the card text shows \"Missing description\")");
            }
            // A spell with two SpellRules, or with none, gives 2 or 0 and fails; only 1 passes.
            if (kind == CardKind.SPELL || kind == CardKind.ENCHANTMENT)
            {
                if (placements != 1)
                    Error(source, "a " + kind.ToString().ToLowerInvariant() + " needs exactly one targeted rule (a "
                        + (kind == CardKind.SPELL ? "SpellRule" : "EnchantmentRule") + "); \"" + name + "\" has " + placements);
            }
            // Units may have no placement rule, but not more than one.
            if (creature && placements > 1)
                Error(source, "a unit can have at most one placement rule; \"" + name + "\" has " + placements);
        }

        /// <summary>
        /// Tries the lower-cased name with all trailing s's removed and with one s added, so
        /// "Moves" tries "move". The suggestion is returned in the rule factory's own spelling.
        /// </summary>
        static string SuggestRule(string name)
        {
            string low = name.ToLowerInvariant();
            foreach (string n in new[] { low.TrimEnd('s'), low + "s" })
                if (RuleFactory.IsKnown(n))
                    return " (did you mean \"" + RuleFactory.JavaName(RuleFactory.GetRuleClass(n)) + "\"?)";
            return "";
        }

        static string ConstructorsOf(Type t)
        {
            // Public and non-public instance constructors are listed as "Name(Type param, ...)" to
            // show what arguments would fit.
            var all = t.GetConstructors(System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var names = all.Select(c => t.Name + "(" + string.Join(", ", c.GetParameters().Select(p => p.ParameterType.Name + " " + p.Name)) + ")").ToList();
            return names.Count == 0 ? "" : "; it has " + string.Join(", ", names);
        }

        /// <summary>
        /// Both append to Problems in call order; IsError is the only difference.
        /// </summary>
        void Error(string source, string message) { Problems.Add(new ContentProblem(source, true, message)); }
        void Warning(string source, string message) { Problems.Add(new ContentProblem(source, false, message)); }

        /// One line per problem, errors first: what the tools print.
        public string Report()
        {
            // OrderBy is stable, so errors and warnings each keep the order they were filed in.
            return string.Join("\n", Problems.OrderBy(p => p.IsError ? 0 : 1).Select(p => p.ToString()));
        }

        /// Whether a loaded card carries the overlay's content tag.
        public static bool IsContent(CardType t)
        {
            // Null is not content; a card is content if its tags have the "content" key.
            return t != null && t.Tags.ContainsKey(ContentTag);
        }

        /// The merged card_types/rule_descs tables and what the overlay
        /// did with them. The tables are plain JSON-shaped rows
        /// (Dictionary<string, object> lists, Json.Write-able).
        public sealed class Result
        {
            /// card_types rows: every original card, with the overlay's
            /// changes, plus the new cards in ascending id.
            public List<Dictionary<string, object>> CardTypes;

            /// rule_descs rows: the originals, each changed rule_descs row
            /// in place and added ones appended, in entry order.
            public List<Dictionary<string, object>> RuleDescs;

            /// The card files that produced a card, in the same order
            /// (rows that fail validation are dropped from the tables AND
            /// from here).
            public List<ContentEntry> Applied;

            /// The card_types rows as JSON text.
            public string CardTypesJson()
            {
                // Rows are serialized as they are, so the content tags written by the overlay are
                // part of the output.
                return Json.Write(CardTypes.Cast<object>().ToList());
            }

            public string RuleDescsJson()
            {
                return Json.Write(RuleDescs.Cast<object>().ToList());
            }

            /// The same tables as the game reads them.
            public CardDatabase Database()
            {
                // The game's database is built by a JSON round trip of both tables, the same path
                // as tables read from text.
                return CardDatabase.FromJson(CardTypesJson(), RuleDescsJson());
            }
        }
    }
}
