/*
 * Builds the semicolon-separated script that starts one road battle. Write emits the parts in a
 * fixed order: the AI line, the starting seat, both decks, the outfit, idol health and rolled
 * idols. It then adds setup calls from the patron's boon, the road's relics, the encounter and the
 * matching story rules, followed by the backdrop, the opponent's chat and a closing campaignEnd
 * marker. Spread moves colliding calls so no two share a square, with encounter and story calls
 * claiming squares first. Background and Difficulty are public helpers that Write also uses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CallersBane.Gameplay;

namespace CallersBane.Server.Campaign
{
    /// Turns a road's battle into the pipe the game plays. Only scrolls that the card database
    /// knows are dealt into either deck.
    public sealed class BattlePipeWriter
    {
        /// <summary>
        /// Source of encounters, patrons, relics, stories, lands and rules; only the instance
        /// methods read it.
        /// </summary>
        private readonly CampaignContent content;
        /// <summary>
        /// Used only to keep known P1 scroll ids and to turn P2 scroll names into ids.
        /// </summary>
        private readonly CardDatabase cards;

        public BattlePipeWriter(CampaignContent content, CardDatabase cards)
        {
            this.content = content ?? throw new ArgumentNullException("content");
            this.cards = cards ?? throw new ArgumentNullException("cards");
        }

        public string Write(Road road, RoadBattle battle)
        {
            if (road == null) { throw new ArgumentNullException("road"); }
            if (battle == null) { throw new ArgumentNullException("battle"); }

            // A missing encounter stops the write with a CampaignException, while a missing patron
            // is allowed and only means no boon setup.
            EncounterDef encounter = content.Encounter(battle.Encounter) ?? throw new CampaignException("This battle has no opponent.");
            PatronDef patron = content.Patron(road.Patron);

            List<string> parts = new List<string>();
            parts.Add("ai(" + Difficulty(road, encounter) + ", " + PipeText.Escape(encounter.Opponent) + ")");
            parts.Add("starts(P1)");
            // The road holds scroll ids and the encounter holds scroll names; unknown ids and
            // names are dropped, and Deck throws if either side ends up empty.
            parts.Add(Deck("P1", road.Deck.Where(id => cards.Find(id) != null)));
            parts.Add(Deck("P2", encounter.Deck.Select(cards.FindByNameNoThrow).Where(t => t != null).Select(t => t.Id)));
            if (encounter.Outfit != null) { parts.Add("outfit(P2, " + PipeText.Escape(encounter.Outfit) + ")"); }

            for (int lane = 0; lane < road.Idols.Length; lane++)
            {
                // Only lanes below 10 get a call: Idols {10, 7, 10, 10, 3} yields idolHp(P1, 1, 7)
                // and idolHp(P1, 4, 3).
                if (road.Idols[lane] < 10) { parts.Add("idolHp(P1, " + Number(lane) + ", " + Number(road.Idols[lane]) + ")"); }
            }
            if (HasShortIdols(battle, encounter))
            {
                // The seed multiplies by 7919 and adds each character of "node/encounter", so it
                // depends only on the road seed, the node and the encounter id; five lanes are
                // then rolled in order 0 to 4.
                long seed = road.Seed;
                string key = battle.Node + "/" + battle.Encounter;
                foreach (char character in key)
                {
                    seed = seed * 7919L + character;
                }
                JavaRandom random = new JavaRandom(seed);
                for (int lane = 0; lane < 5; lane++)
                {
                    parts.Add("idol(P2, " + Number(lane) + ", " + Number(content.Rules.RollBattleIdol(random)) + ")");
                }
            }

            // Each call is paired with a flag that is true for encounter and story calls; Spread
            // lets flagged calls claim squares first.
            List<System.ValueTuple<SetupCall, bool>> setups = new List<System.ValueTuple<SetupCall, bool>>();
            if (patron?.Boon != null) { setups.AddRange(patron.Boon.Setup.Select(c => (c, false))); }
            foreach (RelicDef relic in road.Relics.Select(content.Relic).Where(r => r != null))
            {
                setups.AddRange(relic.Setup.Select(c => (c, false)));
            }
            setups.AddRange(encounter.Setup.Select(c => (c, true)));

            // Counts story units for P2 in final battles. With FinalOpponentUnits 2, the first two
            // pass with the count at 0 and 1, and the third and later calls are skipped. The
            // encounter's own units are not counted.
            int faceless = 0;
            foreach (BattleSetupRule rule in StoryRules(road, battle))
            {
                foreach (SetupCall call in rule.Setup)
                {
                    if (battle.Kind == StopKind.Final && IsOpponentUnit(call))
                    {
                        if (faceless++ >= content.Rules.FinalOpponentUnits) { continue; }
                    }
                    setups.Add((call, true));
                }
            }

            // Spread keeps list order (boon, relics, encounter, story), so only squares may
            // change, not the order of calls.
            parts.AddRange(Spread(setups).Select(c => c.ToCode()));

            // A setup call that paints its own backdrop keeps it; otherwise the first one found
            // for this battle, or the world's note for the land.
            string background = setups.Any(s => s.Item1.Name == "background") ? null : Background(road, battle, encounter);
            if (background != null) { parts.Add("background(" + PipeText.Escape(background) + ")"); }

            string say = Say(encounter, battle);
            if (say != null) { parts.Add(say); }

            // The road id and battle number close the script; every part is joined with "; " and a
            // final ";" is appended.
            parts.Add("campaignEnd(" + road.Id.ToString(CultureInfo.InvariantCulture) + ", " + Number(battle.Number) + ")");
            return string.Join("; ", parts) + ";";
        }

        // The first backdrop named by the patron's boon, the relics, the encounter or the story,
        // in that order.
        public string Background(Road road, RoadBattle battle, EncounterDef encounter)
        {
            if (road == null) { throw new ArgumentNullException("road"); }
            if (battle == null) { throw new ArgumentNullException("battle"); }
            if (encounter == null) { throw new ArgumentNullException("encounter"); }

            // A missing patron or boon starts the chain from an empty sequence, so relics,
            // encounter and story are still searched.
            IEnumerable<SetupCall> found = content.Patron(road.Patron)?.Boon?.Setup
                ?? Enumerable.Empty<SetupCall>();
            // Only a background call with at least one argument counts. If its first argument is
            // not a string, the result is null and the land pool's note is used.
            string stops = found
                .Concat(road.Relics.Select(content.Relic).Where(r => r != null).SelectMany(r => r.Setup))
                .Concat(encounter.Setup)
                .Concat(StoryRules(road, battle).SelectMany(rule => rule.Setup))
                .FirstOrDefault(c => c.Name == "background" && c.Args.Count > 0)
                    ?.Args[0] as string;

            // The world's note for the reach the road is over.
            if (stops == null) { return content.PoolOf(battle.Node)?.Background; }
            return stops;
        }

        // The story's setups for the node this battle is at, whose conditions all hold.
        private IEnumerable<BattleSetupRule> StoryRules(Road road, RoadBattle battle)
        {
            // A patron with no story yields no rules.
            IReadOnlyList<BattleSetupRule> rules = content.Story(road.Patron)?.BattleSetups ?? Array.Empty<BattleSetupRule>();
            // The node must match exactly, and a rule with no conditions always applies at its
            // node because All is true on an empty list.
            return rules.Where(rule => rule.At == battle.Node && rule.When.All(c => c.Holds(road, content.World)));
        }

        /// Every call that names a square gets one of its own: the encounter's and the story's
        /// calls claim theirs first, then the boon's and the relics'. A call whose square is taken
        /// moves to the free square nearest its column, then its row.
        public static List<SetupCall> Spread(IReadOnlyList<System.ValueTuple<SetupCall, bool>> setups)
        {
            if (setups == null) { throw new ArgumentNullException("setups"); }
            // Starts as the calls in input order; only entries moved to another square are
            // replaced.
            List<SetupCall> placed = setups.Select(s => s.Item1).ToList();
            HashSet<System.ValueTuple<string, int, int>> taken = new HashSet<System.ValueTuple<string, int, int>>();
            // Flagged indices sort first, and each group keeps its input order; calls that Places
            // rejects claim nothing.
            foreach (int i in Enumerable.Range(0, setups.Count).OrderBy(i => !setups[i].Item2 ? 1 : 0).ThenBy(i => i))
            {
                if (!Places(placed[i], out string side, out int row, out int column)) { continue; }
                if (taken.Contains((side, row, column)))
                {
                    // Searches that side's 5-by-3 grid for the nearest column, then the nearest
                    // row, then the lower row. For example, with (2,1) taken, (1,1) and (3,1) tie
                    // and (1,1) wins. With all 15 squares taken, the call keeps its original
                    // square.
                    System.Nullable<System.ValueTuple<int, int>> free = Enumerable.Range(0, 5)
                        .SelectMany(r => Enumerable.Range(0, 3).Select(c => (r, c)))
                        .Where(t => !taken.Contains((side, t.Item1, t.Item2)))
                        .OrderBy(t => Math.Abs(t.Item2 - column)).ThenBy(t => Math.Abs(t.Item1 - row)).ThenBy(t => t.Item1)
                        .Select(t => (System.Nullable<System.ValueTuple<int, int>>)t)
                        .FirstOrDefault();
                    if (free == null) { continue; }
                    (row, column) = free.Value;
                    // Argument 2 becomes the new row and argument 3 the new column; every other
                    // argument is kept.
                    placed[i] = new SetupCall(placed[i].Name, placed[i].Args.Select((a, n) => n == 3 ? (object)column : n == 2 ? row : a));
                }
                taken.Add((side, row, column));
            }
            return placed;
        }

        // Calls that name a square: the side first, the row and column third and fourth.
        private static readonly HashSet<string> Placing = new HashSet<string>(StringComparer.Ordinal)
        {
            "unit", "boss", "champion", "legend", "nemesis"
        };

        private static bool IsOpponentUnit(SetupCall call)
        {
            return call.Name == "unit" && call.Args.Count > 0 && string.Equals(call.Args[0] as string, "P2", StringComparison.OrdinalIgnoreCase);
        }

        private static bool Places(SetupCall call, out string side, out int row, out int column)
        {
            side = null;
            row = column = 0;
            // Needs a placing name and at least four arguments; the side is upper-cased below, so
            // "p2" and "P2" compete for the same squares.
            if (!Placing.Contains(call.Name) || call.Args.Count < 4) { return false; }
            if (!(call.Args[0] is string named)) { return false; }
            if (!(Whole(call.Args[2], out row) && Whole(call.Args[3], out column))) { return false; }
            side = named.ToUpperInvariant();
            return true;
        }

        private static bool Whole(object arg, out int value)
        {
            // Only int or long arguments count, and a long is cast to int; any other type fails
            // and leaves -1.
            value = arg is long wide ? (int)wide : arg is int whole ? whole : -1;
            return arg is long || arg is int;
        }

        private string Say(EncounterDef encounter, RoadBattle battle)
        {
            // An encounter with lines of its own says them; any other says its land's.
            IReadOnlyDictionary<string, IReadOnlyList<string>> lines = encounter.Chat.Count > 0
                ? encounter.Chat.ToDictionary(kv => kv.Key, kv => (IReadOnlyList<string>)new[] { kv.Value })
                : content.Lands.FirstOrDefault(l => l.AllEncounters().Contains(encounter))?.Chat;

            List<string> items = new List<string>();
            foreach (string moment in SaySetup.Moments)
            {
                // Moments are visited in SaySetup.Moments order, and each moment that has lines
                // adds its name followed by one escaped line.
                if (lines != null && lines.TryGetValue(moment, out IReadOnlyList<string> choices) && choices.Count > 0)
                {
                    items.Add(moment);
                    // Masking the sign bit keeps the index non-negative; battle number 7 with 3
                    // choices picks index 1.
                    items.Add(PipeText.Escape(choices[(battle.Number & int.MaxValue) % choices.Count]));
                }
            }
            // When no moment has lines, no say call is added.
            return items.Count == 0 ? null : "say(P2, " + string.Join(", ", items) + ")";
        }

        public AiDifficulty Difficulty(Road road, EncounterDef encounter)
        {
            if (road == null) { throw new ArgumentNullException("road"); }
            // A difficulty text that parses as an AiDifficulty in any letter case overrides the
            // computed one; any other text falls back to wins.
            if (encounter?.Difficulty != null && Enum.TryParse(encounter.Difficulty, true, out AiDifficulty declared)) { return declared; }
            // An encounter listed among any land's legends is rated LegendTiersAhead tiers further
            // along.
            bool legend = encounter != null && content.Lands.Any(l => l.Legends.Contains(encounter));
            return content.Rules.DifficultyAfter(road.Wins, legend ? content.Rules.LegendTiersAhead : 0);
        }

        // Battle and event stops roll the opponent's idols, unless the encounter is a trial, a
        // survival fight or sets the opponent's idols itself.
        private static bool HasShortIdols(RoadBattle battle, EncounterDef encounter)
        {
            return (battle.Kind == StopKind.Battle || battle.Kind == StopKind.Event) && !encounter.Trial
                && !encounter.Setup.Any(c => c.Name == "ecSurvive")
                && !encounter.Setup.Any(c => (c.Name == "idol" || c.Name == "idols"
                    || c.Name == "idolHp") && c.Args.Count > 0 && string.Equals(c.Args[0] as string, "P2", StringComparison.OrdinalIgnoreCase));
        }

        private static string Deck(string seat, IEnumerable<int> ids)
        {
            List<int> list = ids.ToList();
            // Raised for an empty list before any text is built, so Write fails as a whole.
            if (list.Count == 0) { throw new CampaignException("A battle needs scrolls on both sides."); }
            return "deck(" + seat + ", " + string.Join(", ", list.Select(Number)) + ")";
        }

        private static string Number(int n)
        {
            return n.ToString(CultureInfo.InvariantCulture);
        }
    }
}
