/*
 * Turns a Road into a JSON object and back again, for storage in a road column. Write flattens the
 * road, its story, and its open battle, stop and reward into nested dictionaries and lists, then
 * hands them to Json.Write. Read parses with Json.Parse, builds a new Road through its
 * constructor, and fills its collections. Missing or wrongly typed fields fall back to defaults
 * rather than failing. A document whose "v" differs from Version gives only a reduced road, and
 * that road is always marked finished.
 */
namespace CallersBane.Server.Campaign
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CallersBane.Gameplay;

    /// The road column's JSON shape.
    public static class RoadCodec
    {
        /// <summary>
        /// Written as "v" and compared by Read. Changing this value makes Read handle every road
        /// already stored in the reduced form.
        /// </summary>
        public const int Version = 2;

        /// <summary>
        /// Builds one dictionary holding every stored field. The optional parts are added
        /// afterwards, and only when they exist.
        /// </summary>
        public static string Write(Road road)
        {
            if (road == null)
            {
                throw new ArgumentNullException(nameof(road));
            }

            var story = road.Story;
            var o = new Dictionary<string, object>
            {
                ["v"] = Version,
                ["profile"] = road.ProfileId,
                ["patron"] = road.Patron,
                ["seed"] = road.Seed,
                ["draws"] = road.Draws,
                ["status"] = road.Status.ToString(),
                ["at"] = road.At,
                ["roamer"] = road.Roamer,
                ["visited"] = road.Visited.ToList<object>(),
                ["cleared"] = road.Cleared.ToList<object>(),
                ["dealt"] = road.Dealt.ToDictionary(d => d.Key, d => (object)new Dictionary<string, object>
                {
                    // Enums are stored by their member names and parsed back case-sensitively, so
                    // renaming a member sends stored values to Read's fallbacks.
                    ["kind"] = d.Value.Kind.ToString(),
                    ["ref"] = d.Value.Ref,
                }),
                ["deck"] = road.Deck.ToList(),
                ["startDeck"] = road.StartDeck.ToList(),
                ["kept"] = road.Kept.ToList(),
                ["idols"] = road.Idols.ToList(),
                ["relics"] = road.Relics.ToList(),
                ["gift"] = road.Gift.ToList(),
                ["tithe"] = road.Tithe,
                ["gold"] = road.Gold,
                ["battles"] = road.BattleCount,
                ["offer"] = road.Offer.ToList(),
                ["offerCopies"] = road.OfferCopies.ToList(),
                ["wins"] = road.Wins,
                ["endGold"] = road.EndGold,
                ["paid"] = road.GoldPaid,
                ["started"] = road.StartedAt,
                ["ended"] = road.EndedAt,
                ["story"] = new Dictionary<string, object>
                {
                    ["flags"] = story.Flags.ToList<object>(),
                    ["allies"] = story.Allies.ToList<object>(),
                    ["enemies"] = story.Enemies.ToList<object>(),
                    ["owners"] = story.Owners.ToDictionary(k => k.Key, k => (object)k.Value),
                    ["goals"] = story.Goals.ToList<object>(),
                    ["notes"] = story.Notes.ToDictionary(k => k.Key, k => (object)k.Value),
                    ["fired"] = story.Fired.ToList<object>(),
                    ["later"] = story.Later.ToList<object>(),
                    ["battles"] = story.Battles.ToDictionary(k => k.Key, k => (object)k.Value),
                    ["revealed"] = story.Revealed.ToList<object>(),
                    ["seq"] = story.Seq,
                    ["pending"] = story.Pending,
                    ["context"] = story.Context.ToString(),
                    ["ending"] = story.Ending,
                    ["log"] = story.Log.Select(e => (object)new Dictionary<string, object>
                    {
                        // Each line is stored as a three-element array of speaker, mood and text.
                        // ReadStory keeps only arrays of exactly that shape whose text is a
                        // string.
                        ["seq"] = e.Seq,
                        ["lines"] = e.Lines.Select(l => (object)new List<object> { l.Speaker, l.Mood, l.Text })
                            .ToList(),
                    }).ToList(),
                },
            };
            // Battle, stop and reward are left out entirely when null. Read treats a missing key
            // as null, so nothing marks an empty one.
            if (road.Battle != null)
            {
                o["battle"] = new Dictionary<string, object>
                {
                    ["node"] = road.Battle.Node,
                    ["encounter"] = road.Battle.Encounter,
                    ["kind"] = road.Battle.Kind.ToString(),
                    ["number"] = road.Battle.Number,
                };
            }

            if (road.Stop != null)
            {
                o["stop"] = new Dictionary<string, object>
                {
                    ["node"] = road.Stop.Node,
                    ["kind"] = road.Stop.Kind.ToString(),
                    ["ref"] = road.Stop.Ref,
                    ["done"] = road.Stop.Done,
                    ["outcome"] = road.Stop.Outcome.ToList(),
                    ["shown"] = road.Stop.Shown.ToList(),
                    ["used"] = road.Stop.Used.ToList(),
                    ["items"] = road.Stop.Items.Select(i => (object)new Dictionary<string, object>
                    {
                        ["relic"] = i.IsRelic,
                        ["ref"] = i.Ref,
                        ["price"] = i.Price,
                        ["sold"] = i.Sold,
                        ["copies"] = i.Copies,
                    }).ToList(),
                };
            }

            if (road.Reward != null)
            {
                o["reward"] = new Dictionary<string, object>
                {
                    ["title"] = road.Reward.Title,
                    ["gold"] = road.Reward.Gold,
                    ["relic"] = road.Reward.Relic,
                    ["lastWord"] = road.Reward.LastWord,
                    ["parting"] = road.Reward.Parting,
                    ["mended"] = road.Reward.Mended,
                };
            }

            // Json.Write receives plain dictionaries, lists, strings, numbers and booleans, plus
            // nulls for unset strings and EndedAt.
            return Json.Write(o);
        }

        /// <summary>
        /// The id is not part of the JSON; the caller supplies it and it goes onto Road.Id. Read
        /// throws only on null input or on JSON whose top level is not an object. Everything else
        /// degrades to defaults.
        /// </summary>
        public static Road Read(string json, long id)
        {
            if (json == null)
            {
                throw new ArgumentNullException(nameof(json));
            }

            var o = Json.Parse(json) as Dictionary<string, object>;
            if (o == null)
            {
                throw new FormatException("A road is a JSON object.");
            }

            // Any "v" other than Version, including a missing one (which reads as 0), takes the
            // reduced path below.
            var closed = Int(o, "v") == Version;
            // A missing patron becomes an empty string, because the Road constructor throws on
            // null. Status in the current form falls back to ABANDONED when the name does not
            // parse. In the reduced form it goes through Over, and At and Roamer are dropped.
            var road = new Road(Int(o, "profile"), Str(o, "patron") ?? string.Empty, Long(o, "seed"))
            {
                Id = id,
                Draws = Int(o, "draws"),
                Status = closed ? Enum<RoadStatus>(Str(o, "status")) ?? RoadStatus.ABANDONED : Over(Str(o, "status")),
                At = closed ? Str(o, "at") : null,
                Roamer = closed ? Str(o, "roamer") : null,
                Gold = Int(o, "gold"),
                BattleCount = Int(o, "battles"),
                Wins = Int(o, "wins"),
                EndGold = Int(o, "endGold"),
                GoldPaid = o.TryGetValue("paid", out var paid) && paid is bool && (bool)paid,
                StartedAt = Long(o, "started"),
                EndedAt = o.TryGetValue("ended", out var ended) && ended is long ? (long)ended : (long?)null,
            };
            foreach (var id2 in Ints(o, "deck"))
            {
                road.Deck.Add(id2);
            }

            foreach (var id2 in Ints(o, "startDeck"))
            {
                road.StartDeck.Add(id2);
            }

            foreach (var id2 in Ints(o, "kept"))
            {
                road.Kept.Add(id2);
            }

            // Only as many stored healths as there are idol slots are copied. Idols missing from
            // the list keep the constructor's IdolMax. For example, a stored [3, 7] gives 3, 7,
            // 10, 10, 10, and a sixth stored value is ignored.
            var idols = Ints(o, "idols");
            for (var i = 0; i < road.Idols.Length && i < idols.Count; i++)
            {
                road.Idols[i] = idols[i];
            }

            foreach (var id2 in Strings(o, "relics"))
            {
                road.Relics.Add(id2);
            }

            // The reduced form stops here, after profile, counters, gold, timestamps, decks, idols
            // and relics. Gift, tithe, visited and cleared nodes, dealt stops, the offer, the
            // story, and the open battle, stop and reward all stay empty or null.
            if (!closed)
            {
                return road;
            }

            foreach (var id2 in Strings(o, "gift"))
            {
                road.Gift.Add(id2);
            }

            road.Tithe = o.TryGetValue("tithe", out var tithe) && tithe is bool && (bool)tithe;
            road.Visited.AddRange(Strings(o, "visited"));
            road.Cleared.AddRange(Strings(o, "cleared"));
            // Dealt entries whose value is not an object are skipped. An unparsable kind becomes
            // Camp, while the ref may come back null.
            foreach (var e in Map(o, "dealt"))
            {
                if (e.Value is Dictionary<string, object> d)
                {
                    road.Dealt[e.Key] = new DealtStop(
                        Enum<StopKind>(Str(d, "kind")) ?? StopKind.Camp,
                        Str(d, "ref"));
                }
            }

            // Offer and OfferCopies are read as two independent lists, each in its stored order,
            // with non-integer elements dropped.
            foreach (var id2 in Ints(o, "offer"))
            {
                road.Offer.Add(id2);
            }

            foreach (var id2 in Ints(o, "offerCopies"))
            {
                road.OfferCopies.Add(id2);
            }

            if (o.TryGetValue("story", out var s) && s is Dictionary<string, object> story)
            {
                ReadStory(road.Story, story);
            }

            // An unknown battle kind falls back to the enum's default value rather than to Camp,
            // unlike the dealt and stop kinds.
            if (o.TryGetValue("battle", out var b) && b is Dictionary<string, object> bat)
            {
                road.Battle = new RoadBattle(
                    Str(bat, "node"),
                    Str(bat, "encounter"),
                    Enum<StopKind>(Str(bat, "kind")) ?? default(StopKind),
                    Int(bat, "number"));
            }

            // Item entries that are not objects are dropped. Copies is raised to at least 1, so a
            // missing or zero count reads as 1.
            if (o.TryGetValue("stop", out var st) && st is Dictionary<string, object> stop)
            {
                road.Stop = new RoadStop(
                    Str(stop, "node"),
                    Enum<StopKind>(Str(stop, "kind")) ?? StopKind.Camp,
                    Str(stop, "ref"),
                    (stop.TryGetValue("items", out var items) && items is List<object> all
                        ? all : new List<object>())
                        .OfType<Dictionary<string, object>>()
                        .Select(i => new MerchantItem(
                            i.TryGetValue("relic", out var r) && r is bool && (bool)r,
                            Str(i, "ref"),
                            Int(i, "price"),
                            i.TryGetValue("sold", out var sold) && sold is bool && (bool)sold,
                            Math.Max(1, Int(i, "copies"))))
                        .ToList())
                {
                    // Done is set in the initializer, after the constructor has received the node,
                    // kind, ref and items.
                    Done = stop.TryGetValue("done", out var settled) && settled is bool && (bool)settled,
                };
                // The outcome strings are passed through Tell rather than added to a list
                // directly. Shown and Used are then appended in stored order.
                road.Stop.Tell(Strings(stop, "outcome"));
                foreach (var s1 in Ints(stop, "shown"))
                {
                    road.Stop.Shown.Add(s1);
                }

                foreach (var s2 in Strings(stop, "used"))
                {
                    road.Stop.Used.Add(s2);
                }
            }

            // Mended is set through the initializer after the constructor has received the title,
            // gold, relic, last word and parting.
            if (o.TryGetValue("reward", out var r2) && r2 is Dictionary<string, object> reward)
            {
                road.Reward = new RoadReward(
                    Str(reward, "title"),
                    Int(reward, "gold"),
                    Str(reward, "relic"),
                    Str(reward, "lastWord"),
                    Str(reward, "parting"))
                {
                    Mended = Int(reward, "mended"),
                };
            }

            return road;
        }

        /// <summary>
        /// Appends to the road's fresh StoryState. Map entries whose value is not a string are
        /// skipped, so Owners, Notes and Battles keep only string values.
        /// </summary>
        private static void ReadStory(StoryState s, Dictionary<string, object> o)
        {
            s.Flags.AddRange(Strings(o, "flags"));
            s.Allies.AddRange(Strings(o, "allies"));
            s.Enemies.AddRange(Strings(o, "enemies"));
            foreach (var e in Map(o, "owners"))
            {
                if (e.Value is string owner)
                {
                    s.Owners[e.Key] = owner;
                }
            }

            s.Goals.AddRange(Strings(o, "goals"));
            foreach (var e in Map(o, "notes"))
            {
                if (e.Value is string note)
                {
                    s.Notes[e.Key] = note;
                }
            }

            s.Fired.AddRange(Strings(o, "fired"));
            s.Later.AddRange(Strings(o, "later"));
            foreach (var e in Map(o, "battles"))
            {
                if (e.Value is string name)
                {
                    s.Battles[e.Key] = name;
                }
            }

            s.Revealed.AddRange(Strings(o, "revealed"));
            s.Seq = Int(o, "seq");
            s.Pending = Str(o, "pending");
            // An unknown or missing context falls back to Arrive.
            s.Context = Enum<BeatTrigger>(Str(o, "context")) ?? BeatTrigger.Arrive;
            s.Ending = Str(o, "ending");
            if (o.TryGetValue("log", out var log) && log is List<object> entries)
            {
                foreach (var e in entries.OfType<Dictionary<string, object>>())
                {
                    // Each line must be a three-element array with a string text. Speaker and mood
                    // become null when they are not strings, and malformed lines are dropped while
                    // the entry itself is kept.
                    var lines = (e.TryGetValue("lines", out var l) && l is List<object> all ? all : new List<object>())
                        .OfType<List<object>>()
                        .Where(x => x.Count == 3 && x[2] is string)
                        .Select(x => new StoryLine(x[0] as string, x[1] as string, (string)x[2]))
                        .ToList();
                    s.Log.Add(new StoryEntry(Int(e, "seq"), lines));
                }
            }
        }

        /// <summary>
        /// Only the exact names "WON" and "LOST" survive. Anything else, including a road stored as
        /// still open, reads as ABANDONED, so a reduced road always reports IsOver.
        /// </summary>
        private static RoadStatus Over(string status)
            => status == "WON" ? RoadStatus.WON : status == "LOST" ? RoadStatus.LOST : RoadStatus.ABANDONED;

        /// <summary>
        /// Gives an empty dictionary when the key is missing or not an object, so callers can loop
        /// over the result without a null check.
        /// </summary>
        private static Dictionary<string, object> Map(Dictionary<string, object> o, string key)
            => o.TryGetValue(key, out var v) && v is Dictionary<string, object> m
                ? m : new Dictionary<string, object>();

        /// <summary>
        /// Gives null for a missing key or a non-string value, including a number stored under that
        /// key.
        /// </summary>
        private static string Str(Dictionary<string, object> o, string key)
            => o.TryGetValue(key, out var v) && v is string s ? s : null;

        /// <summary>
        /// Accepts only a value parsed as long; anything else, such as a string or a missing key,
        /// reads as 0.
        /// </summary>
        private static long Long(Dictionary<string, object> o, string key)
            => o.TryGetValue(key, out var v) && v is long l ? l : 0;

        /// <summary>
        /// Narrows the long by a plain cast, so this shares Long's fallback of 0.
        /// </summary>
        private static int Int(Dictionary<string, object> o, string key) => (int)Long(o, key);

        /// <summary>
        /// Keeps only the elements parsed as long, so a list like [1, "x", 3] gives [1, 3] rather
        /// than putting 0 in the gap.
        /// </summary>
        private static List<int> Ints(Dictionary<string, object> o, string key)
            => o.TryGetValue(key, out var v) && v is List<object> l
                ? l.OfType<long>().Select(x => (int)x).ToList()
                : new List<int>();

        /// <summary>
        /// Drops the non-string elements of the list, and gives an empty list when the key is
        /// missing or not a list.
        /// </summary>
        private static List<string> Strings(Dictionary<string, object> o, string key)
            => o.TryGetValue(key, out var v) && v is List<object> l ? l.OfType<string>().ToList() : new List<string>();

        /// <summary>
        /// Parses case-sensitively and gives null for a null or unknown name, leaving each caller
        /// to choose its own fallback.
        /// </summary>
        private static T? Enum<T>(string name) where T : struct
            => name != null && System.Enum.TryParse(name, false, out T value) ? value : (T?)null;
    }
}
