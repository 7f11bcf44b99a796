/*
 * Turns a campaign folder, or a set of named JSON texts, into one CampaignContent, gathering every
 * content mistake as a message instead of stopping. FromDirectory only reads the files off the
 * disc and hands them to Load. Load parses each text, sorts them by file name, and sends each
 * known file to its reader: rules first, then relics, patrons, lands, world and stories. The
 * readers share one ContentReader per file and one problems collection, so every message carries
 * its file name and a path inside it. A thing whose id cannot be read is dropped, and its siblings
 * still load.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CallersBane.Gameplay;

namespace CallersBane.Server.Campaign
{
    /// <summary>Reads the campaign's content off the disc and checks it once. The names are the
    /// contract with the campaign folder: rules.json, patrons.json, relics.json, world.json,
    /// lands/*.json, stories/*.json, voices.json. A file is JSON read through
    /// CallersBane.Gameplay.Json; a mistake in one is one message, named for the file and the
    /// thing, and the rest of the content loads on.</summary>
    public static class CampaignContentLoader
    {
        /// <summary>
        /// File and folder names are matched exactly and case-sensitively, because Load compares
        /// keys with ordinal string checks.
        /// </summary>
        public const string RulesFile = "rules.json";
        public const string PatronsFile = "patrons.json";
        public const string RelicsFile = "relics.json";
        public const string LandsFolder = "lands";
        public const string WorldFile = "world.json";
        public const string StoriesFolder = "stories";
        public const string VoicesFile = "voices.json";

        /// <summary>The game as it is on the disc: the folder's *.json files, read in name order.</summary>
        public static CampaignContent FromDirectory(string dir, ICollection<string> problems)
        {
            // The problems collection is needed even when nothing goes wrong, so a null one is
            // refused at once rather than on the first mistake.
            if (problems == null) throw new ArgumentNullException("problems");
            var files = new List<KeyValuePair<string, string>>();
            // A missing folder is one message, and Load still runs on an empty list, so the caller
            // gets default rules and empty content lists instead of null.
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            {
                problems.Add("the campaign folder is missing: " + dir);
                return Load(files, problems);
            }
            // The full path gives a fixed prefix to cut from every file path, whether the caller
            // passed a relative or an absolute folder.
            string root = Path.GetFullPath(dir);
            // Subfolders are searched too, since lands and stories each sit in their own folder.
            foreach (string f in Directory.GetFiles(root, "*.json", SearchOption.AllDirectories)
                .OrderBy(f => f, StringComparer.Ordinal))
            {
                // Each key is made relative and uses forward slashes. For example, with root
                // "C:\camp", "C:\camp\lands\north.json" loses the root, then the leading
                // separator, and becomes "lands/north.json", which is the form Load's folder
                // checks expect.
                files.Add(new KeyValuePair<string, string>(
                    f.Substring(root.Length).TrimStart('\\', '/').Replace('\\', '/'), File.ReadAllText(f)));
            }
            return Load(files, problems);
        }

        /// <summary>The game as it is in a set of JSON texts, one per file, named in the campaign
        /// folder's own way: rules.json, relics.json, patrons.json, world.json, and one file per
        /// place or story (lands/*.json and stories/*.json). An error is one message, named for
        /// the file and the thing it is in, says what is expected there, and that thing is left
        /// out, so one mistake in one file makes that thing a gap in the game and nothing else.</summary>
        public static CampaignContent Load(IEnumerable<KeyValuePair<string, string>> files, ICollection<string> problems)
        {
            // Both arguments are checked before any parsing, so a bad call adds no half-finished
            // messages.
            if (files == null) throw new ArgumentNullException("files");
            if (problems == null) throw new ArgumentNullException("problems");
            // The ordinal sorted map makes lands and stories load in one fixed name order,
            // whatever order the caller gave. If a name comes twice, the later text replaces the
            // earlier one.
            var json = new SortedDictionary<string, object>(StringComparer.Ordinal);
            foreach (var f in files)
            {
                // A leading byte-order mark is dropped before parsing. A parse failure of one of
                // the four listed kinds becomes a single message, and the file is left out of the
                // map. Any other exception type goes on to the caller.
                try { json[f.Key] = Gameplay.Json.Parse(f.Value.TrimStart('\uFEFF')); }
                catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException
                    || ex is ArgumentOutOfRangeException || ex is OverflowException)
                { problems.Add(f.Key + ": not valid JSON: " + ex.Message); }
            }
            // Each top-level file gets its own ContentReader, so that file's name tags its
            // messages. An absent or unparsable rules.json leaves the CampaignRules defaults in
            // force.
            CampaignRules rules = json.TryGetValue(RulesFile, out object rulesJson)
                ? ReadRules(new ContentReader(RulesFile, problems), rulesJson) : new CampaignRules();
            var relics = json.TryGetValue(RelicsFile, out object relicsJson)
                ? ReadRelics(new ContentReader(RelicsFile, problems), relicsJson) : new List<RelicDef>();
            var patrons = json.TryGetValue(PatronsFile, out object patronsJson)
                ? ReadPatrons(new ContentReader(PatronsFile, problems), patronsJson) : new List<PatronDef>();
            {
                // A land whose reader returns null is skipped. Other lands still load, so one
                // broken land file leaves only that land missing.
                var lands = new List<LandDef>();
                foreach (KeyValuePair<string, object> f in json.Where(f => f.Key.StartsWith(LandsFolder + "/", StringComparison.Ordinal)))
                {
                    LandDef land = ReadLand(new ContentReader(f.Key, problems), f.Value);
                    if (land != null) lands.Add(land);
                }
                // With no world.json, or one that did not parse, the world stays null.
                WorldDef world = json.TryGetValue(WorldFile, out object worldJson)
                    ? ReadWorld(new ContentReader(WorldFile, problems), worldJson) : null;
                var stories = new List<StoryDef>();
                foreach (KeyValuePair<string, object> f in json.Where(f => f.Key.StartsWith(StoriesFolder + "/", StringComparison.Ordinal)))
                {
                    StoryDef story = ReadStory(new ContentReader(f.Key, problems), f.Value);
                    if (story != null) stories.Add(story);
                }
                // Every parsed key that is not one of the known files and not under lands/ or
                // stories/ is reported by name. voices.json is among the accepted names, so it
                // gets no message here.
                foreach (string k in json.Keys.Where(k => k != RulesFile && k != RelicsFile && k != PatronsFile && k != VoicesFile && k != WorldFile
                    && !k.StartsWith(LandsFolder + "/", StringComparison.Ordinal)
                    && !k.StartsWith(StoriesFolder + "/", StringComparison.Ordinal)))
                    problems.Add(k + ": not a campaign content file (rules.json, world.json, patrons.json, relics.json, lands/*.json, stories/*.json, voices.json)");
                // Content is built from whatever loaded, with problems already recorded. Callers
                // decide from the problems collection whether to use it.
                return new CampaignContent(rules, patrons, lands, relics, world, stories);
            }
        }

        /// <summary>
        /// Each setting starts from the CampaignRules default and is replaced only when the key is
        /// present. The checks at the end report out-of-range values but still return the rules.
        /// </summary>
        private static CampaignRules ReadRules(ContentReader r, object json)
        {
            // The rules file's own root is the path "", so messages name only the key inside
            // rules.json.
            System.Collections.Generic.IDictionary<string, object> o = r.ReadObject(json, "");
            var rules = new CampaignRules();
            List<string> tiers = r.ReadStrings(o, "", "tiers");
            // An empty or absent tiers list keeps the default tiers. For example, ["easy", "hard"]
            // becomes [EASY, HARD]. An unknown name such as "bogus" is reported and stands as
            // MEDIUM, so the array keeps one entry per listed name.
            if (tiers.Count > 0)
                rules.Tiers = tiers.Select((d, i) => Difficulty(r, ContentReader.At("tiers", i), d).GetValueOrDefault(AiDifficulty.MEDIUM)).ToArray();
            // The current value is passed as the fallback, so a missing key leaves the default
            // unchanged.
            rules.TierEvery = r.ReadInt(o, "", "tierEvery", rules.TierEvery);
            rules.LegendTiersAhead = r.ReadInt(o, "", "legendTiersAhead", rules.LegendTiersAhead);
            // Weights and gold are replaced as whole maps, and only when their key is present. A
            // partial map therefore does not merge with the defaults.
            if (ContentReader.Get(o, "weights") != null) rules.Weights = ReadKindNumbers(r, o, "weights");
            if (ContentReader.Get(o, "gold") != null) rules.Gold = ReadKindNumbers(r, o, "gold");
            rules.StartGold = r.ReadInt(o, "", "startGold", rules.StartGold);
            rules.CampMend = r.ReadInt(o, "", "campMend", rules.CampMend);
            rules.TownMend = r.ReadInt(o, "", "townMend", rules.TownMend);
            rules.OfferFromOpponent = r.ReadInt(o, "", "offerFromOpponent", rules.OfferFromOpponent);
            rules.OfferFromLand = r.ReadInt(o, "", "offerFromLand", rules.OfferFromLand);
            rules.OfferRandom = r.ReadInt(o, "", "offerRandom", rules.OfferRandom);
            rules.OfferFromPatron = r.ReadInt(o, "", "offerFromPatron", rules.OfferFromPatron);
            // Numbers returns null for an absent or empty list, and the null-coalescing keeps the
            // default list in that case.
            rules.MerchantCopies = Numbers(r, o, "merchantCopies") ?? rules.MerchantCopies;
            rules.PickCopies = Numbers(r, o, "pickCopies") ?? rules.PickCopies;
            rules.BattleIdols = Numbers(r, o, "battleIdols") ?? rules.BattleIdols;
            rules.MerchantScrolls = r.ReadInt(o, "", "merchantScrolls", rules.MerchantScrolls);
            rules.MerchantRelics = r.ReadInt(o, "", "merchantRelics", rules.MerchantRelics);
            rules.ScrollPrices = Numbers(r, o, "scrollPrices") ?? rules.ScrollPrices;
            rules.RelicPrice = r.ReadInt(o, "", "relicPrice", rules.RelicPrice);
            rules.Roamer = r.ReadString(o, "", "roamer", false);
            rules.GiftRelics = r.ReadInt(o, "", "giftRelics", rules.GiftRelics);
            rules.LegendJoinCopies = r.ReadInt(o, "", "legendJoinCopies", rules.LegendJoinCopies);
            rules.MendPrice = r.ReadInt(o, "", "mendPrice", rules.MendPrice);
            rules.MendAmount = r.ReadInt(o, "", "mendAmount", rules.MendAmount);
            rules.TransformPrice = r.ReadInt(o, "", "transformPrice", rules.TransformPrice);
            rules.TransformOdds = Numbers(r, o, "transformOdds") ?? rules.TransformOdds;
            rules.KeepScrolls = r.ReadInt(o, "", "keepScrolls", rules.KeepScrolls);
            rules.FinalOpponentUnits = r.ReadInt(o, "", "finalOpponentUnits", rules.FinalOpponentUnits);
            rules.RevealRadius = r.ReadInt(o, "", "revealRadius", rules.RevealRadius);
            rules.EndGoldPerWin = r.ReadInt(o, "", "endGoldPerWin", rules.EndGoldPerWin);
            rules.EndGoldPerGoal = r.ReadInt(o, "", "endGoldPerGoal", rules.EndGoldPerGoal);
            rules.EndGoldFulfilled = r.ReadInt(o, "", "endGoldFulfilled", rules.EndGoldFulfilled);
            // All five ranges are checked together and reported as one message at the file's root.
            // For example, tierEvery 0 or revealRadius 0 fails, while keepScrolls 0 passes.
            if (rules.TierEvery < 1 || rules.KeepScrolls < 0 || rules.FinalOpponentUnits < 0
                || rules.RevealRadius < 1 || rules.LegendTiersAhead < 0)
                r.Problem("", "tierEvery and revealRadius are 1 or more, legendTiersAhead, keepScrolls and finalOpponentUnits 0 or more");
            // For example, [2, 1, 1] passes. [1, 1] fails the count, [0, 0, 0] fails the sum, and
            // [-1, 2, 1] fails the sign. The check runs on the final value, so it also covers the
            // defaults.
            if (rules.TransformOdds.Count != 3 || rules.TransformOdds.Any(n => n < 0) || rules.TransformOdds.Sum() == 0)
                r.Problem("transformOdds", "three odds, 0 or more and not all 0: own faction, the other faction, any faction");
            return rules;
        }

        /// <summary>A list of whole numbers the rules name, in its place, or null when there is none.</summary>
        private static IReadOnlyList<int> Numbers(ContentReader r, System.Collections.Generic.IDictionary<string, object> o, string key)
        {
            // Reads the list at the key. Each item must be a JSON whole number, which the parser
            // gives as long.
            System.Collections.Generic.IList<object> list = r.ReadList(ContentReader.Get(o, key), key);
            // A non-number item is reported at its own index and stands as 0, so positions stay
            // aligned. For example, [3, "x"] yields [3, 0] with one message for index 1. Each long
            // is cast to int without a range check.
            return list.Count == 0 ? null : list.Select((v, i) => v is long n ? (int)n : Bad(r, ContentReader.At(key, i))).ToArray();
        }

        /// <summary>
        /// Reports the path and returns 0, so it can stand in place of a number inside a Select.
        /// </summary>
        private static int Bad(ContentReader r, string path)
        {
            r.Problem(path, "a whole number is expected");
            return 0;
        }

        private static IReadOnlyDictionary<StopKind, int> ReadKindNumbers(ContentReader r, System.Collections.Generic.IDictionary<string, object> o, string key)
        {
            // Turns an object of stop-kind names into numbers. Names are matched without regard to
            // case.
            var values = new Dictionary<StopKind, int>();
            System.Collections.Generic.IDictionary<string, object> source = r.ReadObject(ContentReader.Get(o, key), key);
            foreach (string name in source.Keys)
            {
                // Enum.TryParse also accepts numeric strings. The IsDefined check then rejects
                // numbers outside StopKind, so "99" is reported, not stored. A repeated kind keeps
                // the last value read.
                if (Enum.TryParse(name, true, out StopKind kind) && Enum.IsDefined(typeof(StopKind), kind)) values[kind] = r.ReadInt(source, key, name, 0);
                else r.Problem(ContentReader.At(key, name), "not a kind of stop (battle, elite, camp, merchant, tavern, event, legend, final, roamer)");
            }
            return values;
        }

        private static AiDifficulty? Difficulty(ContentReader r, string path, string name)
        {
            // A null name returns null with no message, leaving it to the caller to decide whether
            // the value was needed.
            if (name == null) return null;
            // TUTORIAL and NONE are parsed as enum members but are refused as content difficulties.
            if (Enum.TryParse(name, true, out AiDifficulty d) && Enum.IsDefined(typeof(AiDifficulty), d)
                && d != AiDifficulty.TUTORIAL && d != AiDifficulty.NONE) return d;
            r.Problem(path, "a difficulty is EASY, MEDIUM or HARD");
            return null;
        }

        /// <summary>
        /// Faction names, like difficulties, are matched without regard to case. Numeric strings
        /// must also name a defined member.
        /// </summary>
        private static ResourceType Faction(ContentReader r, string path, string name)
        {
            // SPECIAL is refused. A bad or missing faction is reported and then stands as DECAY,
            // so the object is still built.
            if (name != null && Enum.TryParse(name, true, out ResourceType f) && Enum.IsDefined(typeof(ResourceType), f) && f != ResourceType.SPECIAL) return f;
            r.Problem(path, "a faction is GROWTH, ORDER, ENERGY or DECAY");
            return ResourceType.DECAY;
        }

        /// <summary>
        /// The file's root must be a list. Each relic is read at its index path, and ones without
        /// an id are left out.
        /// </summary>
        private static List<RelicDef> ReadRelics(ContentReader r, object json)
        {
            var relics = new List<RelicDef>();
            System.Collections.Generic.IList<object> list = r.ReadList(json, "");
            for (int i = 0; i < list.Count; i++)
            {
                RelicDef relic = ReadRelic(r, list[i], ContentReader.At("", i));
                if (relic != null) relics.Add(relic);
            }
            return relics;
        }

        /// <summary>
        /// Shared by relics.json and by patron boons, so a boon has the same fields and checks as a
        /// listed relic. Only a missing id drops the relic. Other missing fields are reported while
        /// the relic is still built.
        /// </summary>
        private static RelicDef ReadRelic(ContentReader r, object json, string path)
        {
            System.Collections.Generic.IDictionary<string, object> o = r.ReadObject(json, path);
            string id = r.ReadString(o, path, "id", true);
            if (id == null) return null;
            return new RelicDef(id, r.ReadString(o, path, "name", true),
                r.ReadBool(o, path, "major", false), r.ReadString(o, path, "text", true),
                r.ReadString(o, path, "flavor", false), r.ReadInt(o, path, "price", 0),
                r.ReadCalls(o, path, "setup"), r.ReadEffects(ContentReader.Get(o, "afterWin"), ContentReader.At(path, "afterWin")));
        }

        /// <summary>
        /// Patrons are read inline, and one without an id is skipped with nothing else read from
        /// it.
        /// </summary>
        private static List<PatronDef> ReadPatrons(ContentReader r, object json)
        {
            var patrons = new List<PatronDef>();
            System.Collections.Generic.IList<object> list = r.ReadList(json, "");
            for (int i = 0; i < list.Count; i++)
            {
                string path = ContentReader.At("", i);
                System.Collections.Generic.IDictionary<string, object> o = r.ReadObject(list[i], path);
                string id = r.ReadString(o, path, "id", true);
                if (id == null) continue;
                // The nemesis field is required only for an open patron, so a closed patron may
                // leave it out without a message.
                bool open = r.ReadBool(o, path, "open", false);
                object boon = ContentReader.Get(o, "boon");
                object nemesis = ContentReader.Get(o, "asNemesis");
                // A null pool means the key was absent, while an empty list means it was present
                // but empty. The two cases reach PatronDef apart.
                List<string> pool = ContentReader.Get(o, "pool") == null ? null : r.ReadStrings(o, path, "pool");
                // A faction that is bad or missing is reported and falls back to DECAY, so the
                // patron is still added. A boon or asNemesis is read only when its key is present.
                patrons.Add(new PatronDef(id, r.ReadString(o, path, "card", true),
                    r.ReadString(o, path, "title", false), Faction(r, ContentReader.At(path, "faction"), r.ReadString(o, path, "faction", true)),
                    open, r.ReadString(o, path, "hire", false), r.ReadString(o, path, "nemesis", open),
                    boon == null ? null : ReadRelic(r, boon, ContentReader.At(path, "boon")),
                    r.ReadDeck(o, path, "deck"), pool,
                    nemesis == null ? null : ReadEncounter(r, nemesis, ContentReader.At(path, "asNemesis"))));
            }
            return patrons;
        }

        /// <summary>
        /// Paths are relative to the land's own file, since the reader already carries the file
        /// name.
        /// </summary>
        private static LandDef ReadLand(ContentReader r, object json)
        {
            System.Collections.Generic.IDictionary<string, object> o = r.ReadObject(json, "");
            string id = r.ReadString(o, "", "id", true);
            if (id == null) return null;
            // An absent merchant becomes an empty object, so no message is raised and its scroll
            // and relic lists read as whatever ReadStrings gives for a missing key.
            System.Collections.Generic.IDictionary<string, object> merchant = r.ReadObject(ContentReader.Get(o, "merchant") ?? new Dictionary<string, object>(), "merchant");
            // The same tavern reader is used for taverns and for events, so both share one shape
            // of id, title, text and options.
            return new LandDef(id, r.ReadString(o, "", "name", true),
                Faction(r, "faction", r.ReadString(o, "", "faction", true)), r.ReadString(o, "", "text", false),
                ReadEncounters(r, o, "encounters"), ReadEncounters(r, o, "elites"), ReadEncounters(r, o, "legends"),
                ReadTaverns(r, o, "taverns"),
                r.ReadStrings(merchant, "merchant", "scrolls"), r.ReadStrings(merchant, "merchant", "relics"),
                ReadVoice(r, o), ReadTaverns(r, o, "events"),
                r.ReadString(o, "", "background", false));
        }

        /// <summary>A land's chat lines, each a list of strings under its own name; empty when the land has none.</summary>
        private static Dictionary<string, IReadOnlyList<string>> ReadVoice(ContentReader r, System.Collections.Generic.IDictionary<string, object> o)
        {
            // Every key under chat is taken as a line group, and each value must be a list of
            // strings.
            var voice = new Dictionary<string, IReadOnlyList<string>>();
            object chat = ContentReader.Get(o, "chat");
            // An absent chat is not a mistake and gives an empty map.
            if (chat == null) return voice;
            System.Collections.Generic.IDictionary<string, object> source = r.ReadObject(chat, "chat");
            foreach (string k in source.Keys) voice[k] = r.ReadStrings(source, "chat", k);
            return voice;
        }

        /// <summary>The map of the whole campaign world: its size, lands, grid, places, roads and slots.</summary>
        private static WorldDef ReadWorld(ContentReader r, object json)
        {
            // The world is read in four lists (lands, places, roads and slots), then sized and
            // gridded from cols, rows and grid. A missing size reads as 0.
            System.Collections.Generic.IDictionary<string, object> o = r.ReadObject(json, "");
            var lands = new List<WorldLand>();
            System.Collections.Generic.IList<object> land = r.ReadList(ContentReader.Get(o, LandsFolder), LandsFolder);
            for (int i = 0; i < land.Count; i++)
            {
                string path = ContentReader.At(LandsFolder, i);
                System.Collections.Generic.IDictionary<string, object> s = r.ReadObject(land[i], path);
                string k = r.ReadString(s, path, "key", true);
                string id = r.ReadString(s, path, "id", true);
                // A land entry without both key and id is skipped with nothing more read from it.
                if (k == null || id == null) continue;
                // The key is the land's letter in the grid. For example, "N" passes, while "n" or
                // "NW" is reported and that land is left out.
                if (k.Length != 1 || !char.IsUpper(k[0])) r.Problem(ContentReader.At(path, "key"), "a land's key is one capital letter");
                else lands.Add(new WorldLand(k[0], id, r.ReadString(s, path, "name", false), r.ReadString(s, path, "pool", false)));
            }
            var places = new List<WorldPlace>();
            System.Collections.Generic.IList<object> place = r.ReadList(ContentReader.Get(o, "places"), "places");
            for (int i = 0; i < place.Count; i++)
            {
                string path = ContentReader.At("places", i);
                System.Collections.Generic.IDictionary<string, object> s = r.ReadObject(place[i], path);
                string id = r.ReadString(s, path, "id", true);
                string kind = r.ReadString(s, path, "kind", true);
                if (id == null || kind == null) continue;
                // A place kind is matched without regard to case. A bad kind is reported, but the
                // place is still added.
                if (!Enum.TryParse(kind, true, out PlaceKind listed) || !Enum.IsDefined(typeof(PlaceKind), listed))
                    r.Problem(ContentReader.At(path, "kind"), "a place is a home, city, town, stronghold, site or secret");
                // A bad or missing cell stands as (-1, -1) so the place is still added.
                places.Add(new WorldPlace(id, r.ReadString(s, path, "name", true), r.ReadString(s, path, "land", true),
                    listed, Cell(r, ContentReader.Get(s, "cell"), ContentReader.At(path, "cell")), r.ReadString(s, path, "owner", false),
                    r.ReadBool(s, path, "port", false), r.ReadStrings(s, path, "scrolls")));
            }
            var roads = new List<WorldRoad>();
            System.Collections.Generic.IList<object> road = r.ReadList(ContentReader.Get(o, "roads"), "roads");
            for (int i = 0; i < road.Count; i++)
            {
                string path = ContentReader.At("roads", i);
                System.Collections.Generic.IDictionary<string, object> s = r.ReadObject(road[i], path);
                string from = r.ReadString(s, path, "from", true);
                string to = r.ReadString(s, path, "to", true);
                if (from == null || to == null) continue;
                // Each hex of a road's path is read through Cell at its own index. A bad hex stays
                // in the list as (-1, -1), so the road keeps its length.
                System.Collections.Generic.IList<object> hexes = r.ReadList(ContentReader.Get(s, "path"), ContentReader.At(path, "path"));
                roads.Add(new WorldRoad(from, to, r.ReadBool(s, path, "sea", false),
                    hexes.Select((c, j) => Cell(r, c, ContentReader.At(ContentReader.At(path, "path"), j))).ToList()));
            }
            var slots = new List<KeyValuePair<string, WorldCell>>();
            System.Collections.Generic.IList<object> slot = r.ReadList(ContentReader.Get(o, "slots"), "slots");
            for (int i = 0; i < slot.Count; i++)
            {
                string path = ContentReader.At("slots", i);
                System.Collections.Generic.IDictionary<string, object> s = r.ReadObject(slot[i], path);
                string id = r.ReadString(s, path, "id", true);
                // A slot pairs an id with one hex. Without an id it is skipped.
                if (id != null) slots.Add(new KeyValuePair<string, WorldCell>(id, Cell(r, ContentReader.Get(s, "cell"), ContentReader.At(path, "cell"))));
            }
            // Width and height default to 0 when absent, and nothing here checks them against the
            // grid rows.
            return new WorldDef(r.ReadInt(o, "", "cols", 0), r.ReadInt(o, "", "rows", 0), lands,
                r.ReadStrings(o, "", "grid"), places, roads, slots);
        }

        /// <summary>
        /// A hex is a two-number list. For example, [4, 7] gives column 4, row 7, while [4] or
        /// ["a", 7] is reported and gives (-1, -1).
        /// </summary>
        private static WorldCell Cell(ContentReader r, object json, string path)
        {
            System.Collections.Generic.IList<object> pair = r.ReadList(json, path);
            if (pair.Count == 2 && pair[0] is long c && pair[1] is long row) return new WorldCell((int)c, (int)row);
            r.Problem(path, "a hex is [column, row]");
            return new WorldCell(-1, -1);
        }

        /// <summary>
        /// Shared by a land's encounters, elites and legends. Entries without an id are left out.
        /// </summary>
        private static List<EncounterDef> ReadEncounters(ContentReader r, System.Collections.Generic.IDictionary<string, object> o, string key)
        {
            var encounters = new List<EncounterDef>();
            System.Collections.Generic.IList<object> list = r.ReadList(ContentReader.Get(o, key), key);
            for (int i = 0; i < list.Count; i++)
            {
                EncounterDef encounter = ReadEncounter(r, list[i], ContentReader.At(key, i));
                if (encounter != null) encounters.Add(encounter);
            }
            return encounters;
        }

        /// <summary>
        /// Used for land encounters, patron nemeses and tavern fights, so all three have one shape.
        /// </summary>
        private static EncounterDef ReadEncounter(ContentReader r, object json, string path)
        {
            System.Collections.Generic.IDictionary<string, object> o = r.ReadObject(json, path);
            string id = r.ReadString(o, path, "id", true);
            if (id == null) return null;
            string diff = r.ReadString(o, path, "difficulty", false);
            // The difficulty is only checked here, and the raw string is what the encounter keeps.
            // An unknown name gives a message but does not drop the encounter.
            if (diff != null) Difficulty(r, ContentReader.At(path, "difficulty"), diff);
            return new EncounterDef(id, r.ReadString(o, path, "name", true), r.ReadString(o, path, "opponent", true),
                r.ReadString(o, path, "text", false), r.ReadString(o, path, "twist", false),
                r.ReadDeck(o, path, "deck"), r.ReadCalls(o, path, "setup"),
                diff, r.ReadString(o, path, "relic", false), r.ReadString(o, path, "lastWord", false),
                r.ReadStrings(o, path, "extraOffer"), r.ReadOptionalInt(o, path, "gold"),
                r.ReadString(o, path, "outfit", false), r.ReadBool(o, path, "trial", false),
                r.ReadStringMap(o, path, "chat"), r.ReadString(o, path, "allies", false), r.ReadString(o, path, "parting", false),
                r.ReadStrings(o, path, "patrons"));
        }

        /// <summary>
        /// Reads both taverns and events, given the key. A tavern without an id is skipped. Other
        /// missing fields are reported and the tavern is kept.
        /// </summary>
        private static List<TavernDef> ReadTaverns(ContentReader r, System.Collections.Generic.IDictionary<string, object> o, string key = "taverns")
        {
            var taverns = new List<TavernDef>();
            System.Collections.Generic.IList<object> tavernList = r.ReadList(ContentReader.Get(o, key), key);
            for (int i = 0; i < tavernList.Count; i++)
            {
                string path = ContentReader.At(key, i);
                System.Collections.Generic.IDictionary<string, object> t = r.ReadObject(tavernList[i], path);
                string id = r.ReadString(t, path, "id", true);
                if (id == null) continue;
                var options = new List<TavernOption>();
                // Options are read at nested paths, so a message names the tavern index and the
                // option index.
                System.Collections.Generic.IList<object> optionList = r.ReadList(ContentReader.Get(t, "options"), ContentReader.At(path, "options"));
                for (int j = 0; j < optionList.Count; j++)
                {
                    string path2 = ContentReader.At(ContentReader.At(path, "options"), j);
                    System.Collections.Generic.IDictionary<string, object> v = r.ReadObject(optionList[j], path2);
                    string label = r.ReadString(v, path2, "label", true);
                    object fight = ContentReader.Get(v, "fight");
                    // An option without a label is skipped. Its fight, effects and win are read
                    // only for kept options.
                    if (label == null) continue;
                    options.Add(new TavernOption(label, r.ReadString(v, path2, "text", false), r.ReadInt(v, path2, "cost", 0),
                        r.ReadEffects(ContentReader.Get(v, "effects"), ContentReader.At(path2, "effects")), r.ReadString(v, path2, "about", false),
                        fight == null ? null : ReadEncounter(r, fight, ContentReader.At(path2, "fight")),
                        r.ReadEffects(ContentReader.Get(v, "win"), ContentReader.At(path2, "win"))));
                }
                // A tavern is added even if every option was dropped.
                taverns.Add(new TavernDef(id, r.ReadString(t, path, "title", true), r.ReadString(t, path, "text", true), options));
            }
            return taverns;
        }

        /// <summary>
        /// The patron is the story's key. Without it the whole story file yields nothing.
        /// </summary>
        private static StoryDef ReadStory(ContentReader r, object json)
        {
            System.Collections.Generic.IDictionary<string, object> o = r.ReadObject(json, "");
            string patron = r.ReadString(o, "", "patron", true);
            if (patron == null) return null;
            // An absent opens object becomes empty, so both opening counts read as 0.
            System.Collections.Generic.IDictionary<string, object> opens = r.ReadObject(ContentReader.Get(o, "opens") ?? new Dictionary<string, object>(), "opens");
            var goals = new List<StoryGoal>();
            System.Collections.Generic.IList<object> goalList = r.ReadList(ContentReader.Get(o, "goals"), "goals");
            for (int i = 0; i < goalList.Count; i++)
            {
                string path = ContentReader.At("goals", i);
                System.Collections.Generic.IDictionary<string, object> t = r.ReadObject(goalList[i], path);
                string id = r.ReadString(t, path, "id", true);
                if (id != null) goals.Add(new StoryGoal(id, r.ReadString(t, path, "title", true), r.ReadString(t, path, "text", false)));
            }
            var beats = new List<StoryBeat>();
            System.Collections.Generic.IList<object> beatList = r.ReadList(ContentReader.Get(o, "beats"), "beats");
            for (int i = 0; i < beatList.Count; i++)
            {
                StoryBeat beat = ReadBeat(r, beatList[i], ContentReader.At("beats", i));
                if (beat != null) beats.Add(beat);
            }
            var endings = new List<StoryEnding>();
            System.Collections.Generic.IList<object> endingList = r.ReadList(ContentReader.Get(o, "endings"), "endings");
            for (int i = 0; i < endingList.Count; i++)
            {
                string path = ContentReader.At("endings", i);
                System.Collections.Generic.IDictionary<string, object> t = r.ReadObject(endingList[i], path);
                string id = r.ReadString(t, path, "id", true);
                if (id != null) endings.Add(new StoryEnding(id, r.ReadString(t, path, "title", true), r.ReadString(t, path, "text", true)));
            }
            var battleSetups = new List<BattleSetupRule>();
            System.Collections.Generic.IList<object> setupList = r.ReadList(ContentReader.Get(o, "battleSetups"), "battleSetups");
            for (int i = 0; i < setupList.Count; i++)
            {
                string path = ContentReader.At("battleSetups", i);
                System.Collections.Generic.IDictionary<string, object> t = r.ReadObject(setupList[i], path);
                string at = r.ReadString(t, path, "at", true);
                if (at != null) battleSetups.Add(new BattleSetupRule(at, Conditions(r, t, path), r.ReadCalls(t, path, "setup")));
            }
            // A story is built from the goals, beats, endings and setups that kept their ids, plus
            // start, seat and the owners map.
            return new StoryDef(patron, r.ReadString(o, "", "start", true), r.ReadString(o, "", "seat", true),
                r.ReadInt(opens, "opens", "goals", 0), r.ReadInt(opens, "opens", "wins", 0), goals, beats, endings, battleSetups,
                r.ReadStringMap(o, "", "owners"));
        }

        /// <summary>
        /// A beat needs both id and on, and is dropped without them.
        /// </summary>
        private static StoryBeat ReadBeat(ContentReader r, object json, string path)
        {
            System.Collections.Generic.IDictionary<string, object> o = r.ReadObject(json, path);
            string id = r.ReadString(o, path, "id", true);
            string on = r.ReadString(o, path, "on", true);
            if (id == null || on == null) return null;
            // An unknown trigger is reported, but the beat is still built with the value the parse
            // left.
            if (!Enum.TryParse(on, true, out BeatTrigger trigger) || !Enum.IsDefined(typeof(BeatTrigger), trigger))
                r.Problem(ContentReader.At(path, "on"), "a beat is said on start, arrive, win or clock");
            var choices = new List<StoryChoice>();
            System.Collections.Generic.IList<object> list = r.ReadList(ContentReader.Get(o, "choices"), ContentReader.At(path, "choices"));
            for (int i = 0; i < list.Count; i++)
            {
                string path2 = ContentReader.At(ContentReader.At(path, "choices"), i);
                System.Collections.Generic.IDictionary<string, object> t = r.ReadObject(list[i], path2);
                string label = r.ReadString(t, path2, "label", true);
                if (label == null) continue;
                choices.Add(new StoryChoice(label, Conditions(r, t, path2), r.ReadString(t, path2, "reason", false),
                    Lines(r, t, path2), r.ReadEffects(ContentReader.Get(t, "effects"), ContentReader.At(path2, "effects")),
                    r.ReadBool(t, path2, "later", false)));
            }
            // Conditions, lines and effects are read from the beat's own object at its path.
            // Choices carry the same parts, read one level down.
            return new StoryBeat(id, r.ReadString(o, path, "at", false), trigger, Conditions(r, o, path),
                Lines(r, o, path), choices, r.ReadEffects(ContentReader.Get(o, "effects"), ContentReader.At(path, "effects")));
        }

        /// <summary>
        /// Each when string is parsed by StoryCondition.Parse. A null result is reported with the
        /// parser's own message at that string's index, and that condition is left out.
        /// </summary>
        private static List<StoryCondition> Conditions(ContentReader r, System.Collections.Generic.IDictionary<string, object> o, string path)
        {
            var conditions = new List<StoryCondition>();
            List<string> when = r.ReadStrings(o, path, "when");
            for (int i = 0; i < when.Count; i++)
            {
                StoryCondition c = StoryCondition.Parse(when[i], out string error);
                if (c == null) r.Problem(ContentReader.At(ContentReader.At(path, "when"), i), error);
                else conditions.Add(c);
            }
            return conditions;
        }

        /// <summary>
        /// Each line is a three-item list of strings.
        /// </summary>
        private static List<StoryLine> Lines(ContentReader r, System.Collections.Generic.IDictionary<string, object> o, string path)
        {
            var lines = new List<StoryLine>();
            System.Collections.Generic.IList<object> list = r.ReadList(ContentReader.Get(o, "lines"), ContentReader.At(path, "lines"));
            for (int i = 0; i < list.Count; i++)
            {
                string path2 = ContentReader.At(ContentReader.At(path, "lines"), i);
                System.Collections.Generic.IList<object> t = r.ReadList(list[i], path2);
                // For example, ["guide", "calm", "Hello"] passes. An empty text, a non-string item
                // or a wrong count is reported and the line is left out.
                if (t.Count == 3 && t[0] is string speaker && t[1] is string mood && t[2] is string text && text.Length > 0) lines.Add(new StoryLine(speaker, mood, text));
                else r.Problem(path2, "a line is [speaker, mood, text]");
            }
            return lines;
        }
    }
}
