using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CallersBane.Gameplay;

namespace CallersBane.Server.Campaign {
    /// <summary>Reads an authored JSON file, reporting line and path for every problem rather
    /// than stopping at the first. Shared by the road and scroll catalogues.</summary>
    public sealed class ContentReader {
        readonly ICollection<string> problems;

        public ContentReader(string file, ICollection<string> problems) {
            File = file ?? throw new ArgumentNullException("file");
            this.problems = problems ?? throw new ArgumentNullException("problems");
        }

        public string File { get; }

        public void Problem(string path, string message) {
            // Messages read "file: path: message", or "file: message" when there is no path.
            problems.Add(File + ": " + (string.IsNullOrEmpty(path) ? "" : path + ": ") + message);
        }

        public static string At(string path, string key) {
            // A path is built up as "land.taverns[2].options" through At(string) and At(int).
            return string.IsNullOrEmpty(path) ? key : path + "." + key;
        }

        public static string At(string path, int index) {
            return path + "[" + index.ToString(CultureInfo.InvariantCulture) + "]";
        }

        public IDictionary<string, object> ReadObject(object value, string path) {
            // Unlike ReadList, a null value here is reported, because an object is never optional
            // where this is called directly.
            var dict = value as IDictionary<string, object>;
            if (dict != null) return dict;
            Problem(path, "an object is expected");
            return new Dictionary<string, object>();
        }

        public IList<object> ReadList(object value, string path) {
            // An absent list is read as empty without a problem, so optional lists need no special
            // handling by callers.
            if (value == null) return new List<object>();
            var list = value as IList<object>;
            if (list != null) return list;
            Problem(path, "a list is expected");
            return new List<object>();
        }

        public static object Get(IDictionary<string, object> o, string key) {
            object value;
            return o != null && o.TryGetValue(key, out value) ? value : null;
        }

        public string ReadString(IDictionary<string, object> o, string path, string key, bool required) {
            var value = Get(o, key);
            if (value == null) {
                if (required) Problem(At(path, key), "missing");
                return null;
            }
            var s = value as string;
            if (s != null) return s;
            Problem(At(path, key), "a string is expected");
            return null;
        }

        // A mend of zero and copies of zero are not authoring mistakes, so the default is 0
        // rather than an error.
        public int ReadInt(IDictionary<string, object> o, string path, string key, int def) {
            var value = Get(o, key);
            if (value == null) return def;
            // Only long values are taken as whole numbers; a double such as 2.0 is reported. The
            // range check keeps the cast to int from wrapping.
            if (value is long && (long)value >= 0 && (long)value <= int.MaxValue) return (int)(long)value;
            Problem(At(path, key), "a whole number, 0 or more, is expected");
            return def;
        }

        // The default for a group's pass mark is the Road's own, not 0, so "absent" has to
        // read back as absent rather than as 0.
        public int? ReadOptionalInt(IDictionary<string, object> o, string path, string key) {
            // A key that is present but invalid is reported and reads back as 0, not null.
            return Get(o, key) == null ? (int?)null : ReadInt(o, path, key, 0);
        }

        public double ReadDouble(object v, string path, double def) {
            if (v is long) return (long)v;
            if (v is double) return (double)v;
            Problem(path, "a number is expected");
            return def;
        }

        public bool ReadBool(IDictionary<string, object> o, string path, string key, bool def) {
            var value = Get(o, key);
            if (value == null) return def;
            if (value is bool) return (bool)value;
            Problem(At(path, key), "true or false is expected");
            return def;
        }

        /// <summary>A list of strings, reporting any entry that is not one rather than dropping
        /// it silently.</summary>
        public List<string> ReadStrings(IDictionary<string, object> o, string path, string key) {
            var at = At(path, key);
            var result = new List<string>();
            var list = ReadList(Get(o, key), at);
            for (int i = 0; i < list.Count; i++) {
                var s = list[i] as string;
                if (s != null) result.Add(s);
                else Problem(At(at, i), "a string is expected");
            }
            return result;
        }

        // "x4" repeats a scroll, so a deck is readable the way a scroller counts its own
        // copies rather than being a scroll name repeated over and over.
        static readonly System.Text.RegularExpressions.Regex Copies =
            new System.Text.RegularExpressions.Regex(@"^(.*\S)\s+x(\d+)$",
                System.Text.RegularExpressions.RegexOptions.CultureInvariant);

        const int MaxCopies = 99;

        public List<string> ReadDeck(IDictionary<string, object> o, string path, string key) {
            var result = new List<string>();
            foreach (var name in ReadStrings(o, path, key)) {
                // A name that does not end in " x" and digits is taken whole, trimmed, as a single
                // copy. For "Gravelock x4", group 1 is "Gravelock" and group 2 is "4", so four
                // entries are added. "x0" matches and adds none, without a problem being reported.
                var m = Copies.Match(name);
                if (!m.Success) { result.Add(name.Trim()); continue; }
                int count;
                // NumberStyles.None admits digits only. A count too long for an int fails to parse
                // and is reported with the same message as one over MaxCopies. The offending entry
                // is skipped, and the rest of the deck is still read.
                if (!int.TryParse(m.Groups[2].Value, NumberStyles.None,
                        CultureInfo.InvariantCulture, out count) || count > MaxCopies) {
                    Problem(At(path, key), "'" + name + "': a deck holds at most " +
                        MaxCopies.ToString() + " copies of a scroll");
                    continue;
                }
                result.AddRange(Enumerable.Repeat(m.Groups[1].Value, count));
            }
            return result;
        }

        /// <summary>A map of name to text, reporting any value that is not a string.</summary>
        public IReadOnlyDictionary<string, string> ReadStringMap(IDictionary<string, object> o,
                string path, string key) {
            var result = new Dictionary<string, string>(StringComparer.Ordinal);
            var value = Get(o, key);
            // An absent map is empty and not reported. A map that is present but not an object is
            // reported by ReadObject.
            if (value == null) return result;
            foreach (var pair in ReadObject(value, At(path, key))) {
                var s = pair.Value as string;
                // Keys compare ordinally. Entries that are not strings are reported and left out,
                // while the others are kept.
                if (s != null) result[pair.Key] = s;
                else Problem(At(At(path, key), pair.Key), "a string is expected");
            }
            return result;
        }

        /// <summary>A setup call is authored as a JSON array headed by the function's name, so
        /// a setup reads the way it plays: <c>["heat", "DigitalHeat", 1]</c>. A call in an
        /// argument position is itself such an array.</summary>
        public SetupCall ReadCall(object value, string path) {
            // A null value reads as an empty list, so an absent call falls through to the
            // missing-name problem below rather than to "a list is expected".
            var list = ReadList(value, path);
            string function = list.Count > 0 ? list[0] as string : null;
            if (function == null) {
                Problem(path, "a setup call is a list that starts with the function's name");
                return null;
            }
            var args = new List<object>();
            // Arguments start at index 1 because index 0 is the function's name. A path such as
            // "setup[0][2]" therefore points at the argument's own place in the authored array.
            for (int i = 1; i < list.Count; i++) {
                var arg = list[i];
                var nested = arg as IList<object>;
                if (nested != null) {
                    var call = ReadCall(arg, At(path, i));
                    // A nested call that fails has already reported its own problem. The outer
                    // call is dropped whole rather than kept with a hole in its arguments.
                    if (call == null) return null;
                    args.Add(call);
                } else if (arg is string || arg is long || arg is bool) {
                    args.Add(arg);
                } else {
                    Problem(At(path, i), "an argument is a string, a whole number, true/false or a nested call");
                    return null;
                }
            }
            // Any ArgumentException from SetupCall becomes a reported problem, so one bad call
            // does not abort the reading of the file.
            try { return new SetupCall(function, args); }
            catch (ArgumentException e) { Problem(path, e.Message); return null; }
        }

        public List<SetupCall> ReadCalls(IDictionary<string, object> o, string path, string key) {
            var at = At(path, key);
            var result = new List<SetupCall>();
            var list = ReadList(Get(o, key), at);
            for (int i = 0; i < list.Count; i++) {
                var call = ReadCall(list[i], At(at, i));
                if (call != null) result.Add(call);
            }
            return result;
        }

        public List<RoadEffect> ReadEffects(object value, string path) {
            var result = new List<RoadEffect>();
            var list = ReadList(value, path);
            for (int i = 0; i < list.Count; i++) {
                var effect = ReadEffect(list[i], At(path, i));
                if (effect != null) result.Add(effect);
            }
            return result;
        }

        RoadEffect ReadEffect(object value, string path) {
            var list = ReadList(value, path);
            // An empty list or a non-string head leaves kind null, which falls to the default case
            // and reports the full list of effect shapes.
            string kind = list.Count > 0 ? list[0] as string : null;
            object arg = list.Count > 1 ? list[1] : null;
            switch (kind) {
                case "gold": return new RoadEffect(RoadEffectKind.Gold, Amount(arg, path, true), null);
                case "mend": return new RoadEffect(RoadEffectKind.Mend, Amount(arg, path, false), null);
                case "damage": return new RoadEffect(RoadEffectKind.Damage, Amount(arg, path, false), null);
                case "damageIdol": return new RoadEffect(RoadEffectKind.DamageIdol, Amount(arg, path, false), null);
                case "scroll": return new RoadEffect(RoadEffectKind.Scroll,
                    list.Count > 2 ? Amount(list[2], path, false) : 0, Name(arg, path));
                case "flag": return new RoadEffect(RoadEffectKind.Flag, 0, Name(arg, path));
                case "unflag": return new RoadEffect(RoadEffectKind.Unflag, 0, Name(arg, path));
                case "ally": return new RoadEffect(RoadEffectKind.Ally, 0, Name(arg, path));
                case "enemy": return new RoadEffect(RoadEffectKind.Enemy, 0, Name(arg, path));
                case "reveal": return new RoadEffect(RoadEffectKind.Reveal, 0, Name(arg, path));
                case "goal": return new RoadEffect(RoadEffectKind.Goal, 0, Name(arg, path));
                case "fight": return new RoadEffect(RoadEffectKind.Fight, 0, Name(arg, path));
                case "ending": return new RoadEffect(RoadEffectKind.Ending, 0, Name(arg, path));
                case "owner": return new RoadEffect(RoadEffectKind.Owner, 0,
                    Name(arg, path), Name(list.Count > 2 ? list[2] : null, path));
                case "battle": return new RoadEffect(RoadEffectKind.Battle, 0,
                    Name(arg, path), Name(list.Count > 2 ? list[2] : null, path));
                case "note": return new RoadEffect(RoadEffectKind.Note, 0,
                    Name(arg, path), Name(list.Count > 2 ? list[2] : null, path));
                case "randomScroll":
                    string whose = Name(arg, path);
                    // The effect is still returned with whatever was read, so reading continues
                    // after the problem is reported.
                    if (whose != "patron" && whose != "land")
                        Problem(path, "randomScroll takes \"patron\" or \"land\"");
                    return new RoadEffect(RoadEffectKind.RandomScroll, 0, whose);
                case "relic": return new RoadEffect(RoadEffectKind.Relic, 0, Name(arg, path));
                case "transform": return new RoadEffect(RoadEffectKind.Transform, 0, null);
                case "giveRelic": return new RoadEffect(RoadEffectKind.GiveRelic, 0, null);
                case "chance":
                    // A chance that is not a number is reported and read as 0.5. A chance outside
                    // 0 to 1 is reported but kept as authored. The two branches are read even when
                    // absent, and an absent branch becomes an empty list.
                    double p = ReadDouble(arg, At(path, 1), 0.5);
                    if (p < 0 || p > 1) Problem(At(path, 1), "a chance is between 0 and 1");
                    return new RoadEffect(RoadEffectKind.Chance, 0, null, p,
                        ReadEffects(list.Count > 2 ? list[2] : null, At(path, 2)),
                        ReadEffects(list.Count > 3 ? list[3] : null, At(path, 3)));
                default:
                    Problem(path, "an effect is [\"gold\"|\"mend\"|\"damage\"|\"damageIdol\", n], [\"scroll\", " +
                        "name(, copies)], [\"randomScroll\", \"patron\"|\"land\"], [\"relic\", id|\"minor\"], " +
                        "[\"giveRelic\"], [\"transform\"], [\"chance\", p, [...], [...]], [\"flag\"|\"unflag\"" +
                        "|\"ally\"|\"enemy\"|\"reveal\"|\"goal\"|\"fight\"|\"ending\", name], " +
                        "[\"owner\", place, people], [\"battle\", place, encounter] or [\"note\", goal, text]");
                    return null;
            }
        }

        // Gold may be spent as well as found, so it is the one amount read with its sign.
        int Amount(object arg, string path, bool allowNegative) {
            // Only long values are accepted, and the bounds are checked before the narrowing cast
            // so it cannot wrap. For example, -5 is accepted for gold but reported for mend.
            if (arg is long && (long)arg <= int.MaxValue && (long)arg >= (allowNegative ? int.MinValue : 0))
                return (int)(long)arg;
            Problem(path, allowNegative ? "a whole number is expected" : "a whole number of 0 or more is expected");
            // A rejected amount becomes 0, so the effect still exists and further problems in the
            // file are still found.
            return 0;
        }

        string Name(object arg, string path) {
            var s = arg as string;
            // An empty string counts as missing. After the problem is reported, "" is returned so
            // the caller can still build its effect.
            if (s != null && s.Length > 0) return s;
            Problem(path, "a name is expected");
            return "";
        }
    }

    /// <summary>Where a journey stops: the kind of stop and what it refers to.</summary>
    public sealed class DealtStop {
        public DealtStop(StopKind kind, string reference) { Kind = kind; Ref = reference; }
        public StopKind Kind { get; }
        public string Ref { get; }
    }

    /// <summary>One place a journey can stop: the opponent, their deck and setup, and what
    /// the encounter offers.</summary>
    public sealed class EncounterDef {
        public EncounterDef(string id, string name, string opponent, string text, string twist,
                IEnumerable<string> deck, IEnumerable<SetupCall> setup, string difficulty,
                string relic, string lastWord, IEnumerable<string> extraOffer, int? gold,
                string outfit = null, bool trial = false,
                IReadOnlyDictionary<string, string> chat = null, string allies = null,
                string parting = null, IEnumerable<string> patrons = null) {
            Id = id ?? throw new ArgumentNullException("id");
            // Name falls back to the id, and Opponent falls back to Name, so an encounter with
            // only an id still has both.
            Name = name ?? id;
            Opponent = opponent ?? Name;
            Text = text ?? "";
            Twist = twist;
            // Null lists are stored as empty arrays, so the properties are never null. The arrays
            // are copies, so later changes to the caller's collections do not reach the
            // definition.
            Deck = (deck ?? Enumerable.Empty<string>()).ToArray();
            Setup = (setup ?? Enumerable.Empty<SetupCall>()).ToArray();
            Difficulty = difficulty;
            Relic = relic;
            LastWord = lastWord;
            ExtraOffer = (extraOffer ?? Enumerable.Empty<string>()).ToArray();
            Gold = gold;
            Outfit = outfit;
            Trial = trial;
            Chat = chat ?? new Dictionary<string, string>();
            Allies = allies;
            Parting = parting;
            Patrons = (patrons ?? Enumerable.Empty<string>()).ToArray();
        }

        public string Id { get; }
        public string Name { get; }
        public string Opponent { get; }
        public string Text { get; }
        public string Twist { get; }
        public IReadOnlyList<string> Deck { get; }
        public IReadOnlyList<SetupCall> Setup { get; }
        public string Difficulty { get; }
        public string Relic { get; }
        public string LastWord { get; }
        public IReadOnlyList<string> ExtraOffer { get; }
        public int? Gold { get; }
        public string Outfit { get; }
        public bool Trial { get; }

        /// <summary>The opponent's lines, by key. Empty when none are authored.</summary>
        public IReadOnlyDictionary<string, string> Chat { get; }

        public string Allies { get; }
        public string Parting { get; }

        /// <summary>The patrons this encounter is dealt to. Empty means it is dealt to every
        /// patron.</summary>
        public IReadOnlyList<string> Patrons { get; }

        /// <summary>Whether the encounter is dealt to this patron.</summary>
        public bool DealtTo(string patron) {
            // Patron names match by exact, case-sensitive comparison.
            return Patrons.Count == 0 || Patrons.Contains(patron, StringComparer.Ordinal);
        }
    }

    /// <summary>A land of the campaign, with its own taverns, encounters and merchant.</summary>
    public sealed class LandDef {
        public LandDef(string id, string name, ResourceType faction, string text,
                IEnumerable<EncounterDef> encounters, IEnumerable<EncounterDef> elites,
                IEnumerable<EncounterDef> legends, IEnumerable<TavernDef> taverns,
                IEnumerable<string> merchantScrolls, IEnumerable<string> merchantRelics,
                IReadOnlyDictionary<string, IReadOnlyList<string>> chat = null,
                IEnumerable<TavernDef> events = null, string background = null) {
            Id = id ?? throw new ArgumentNullException("id");
            Name = name ?? id;
            Faction = faction;
            Text = text ?? "";
            Encounters = (encounters ?? Enumerable.Empty<EncounterDef>()).ToArray();
            Elites = (elites ?? Enumerable.Empty<EncounterDef>()).ToArray();
            Legends = (legends ?? Enumerable.Empty<EncounterDef>()).ToArray();
            Taverns = (taverns ?? Enumerable.Empty<TavernDef>()).ToArray();
            Events = (events ?? Enumerable.Empty<TavernDef>()).ToArray();
            MerchantScrolls = (merchantScrolls ?? Enumerable.Empty<string>()).ToArray();
            MerchantRelics = (merchantRelics ?? Enumerable.Empty<string>()).ToArray();
            Chat = chat ?? new Dictionary<string, IReadOnlyList<string>>();
            Background = background;
        }

        public string Id { get; }
        public string Name { get; }
        public ResourceType Faction { get; }
        public string Text { get; }
        public IReadOnlyList<EncounterDef> Encounters { get; }
        public IReadOnlyList<EncounterDef> Elites { get; }
        public IReadOnlyList<EncounterDef> Legends { get; }
        public IReadOnlyList<TavernDef> Taverns { get; }

        /// <summary>The things that happen on the way, set apart from the taverns.</summary>
        public IReadOnlyList<TavernDef> Events { get; }
        public IReadOnlyList<string> MerchantScrolls { get; }
        public IReadOnlyList<string> MerchantRelics { get; }
        public IReadOnlyDictionary<string, IReadOnlyList<string>> Chat { get; }
        public string Background { get; }

        /// <summary>The encounters that end in a fight, whichever pool they are drawn from,
        /// together with the fights that the land's events lead to.</summary>
        public IEnumerable<EncounterDef> AllEncounters() {
            // Only event options that lead to a fight add to this, and each such option adds its
            // Fight.
            return Encounters.Concat(Elites).Concat(Legends)
                .Concat(Events.SelectMany(e => e.Options).Where(o => o.Fight != null).Select(o => o.Fight));
        }
    }

    /// <summary>One stock item at a market, and whether the Traveller has taken it.</summary>
    public sealed class MerchantItem {
        public MerchantItem(bool isRelic, string reference, int price, bool sold, int copies = 1) {
            IsRelic = isRelic;
            Ref = reference;
            Price = price;
            Sold = sold;
            // A scroll's copies in a deck is something a market OFFERS, not something a
            // scroll is: the same name can be ten copies at one stall and one at the next,
            // and pinning the count to the scroll would make that a second scroll.
            Copies = copies < 1 ? 1 : copies;
        }
        public bool IsRelic { get; }
        public string Ref { get; }
        public int Price { get; }
        public bool Sold { get; set; }

        /// <summary>Copies of a scroll put in the Traveller's deck when bought; 1 for a relic.</summary>
        public int Copies { get; }
    }
}
