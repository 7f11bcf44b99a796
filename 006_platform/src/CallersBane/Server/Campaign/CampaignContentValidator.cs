/*
 * Gathers every content problem into one list of "where: what" strings instead of stopping at the
 * first. Check builds one Checker around that list and runs its passes in a fixed order: rules,
 * relics, each land, each patron, the world, each story, then unique ids. The list's order is the
 * report order, and an empty list means nothing was found. The shared helpers (Card, Place,
 * Setups, Effects, Duplicates) report into the same list. Some of them also return a value that a
 * pass uses for a further check, such as the scroll that Card finds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CallersBane.Gameplay;

namespace CallersBane.Server.Campaign;

/// <summary>
/// The things the loader doesn't check. Every scroll, relic, encounter, place, goal
/// and ending that content names must exist. Chat lines must fit. Taverns and events
/// must keep to their size. A boon's or relic's setup must be able to be seated.
/// </summary>
public static partial class CampaignContentValidator
{
    /// <summary>The most words a tavern's or event's scene may have.</summary>
    public const int TavernWords = 100;

    /// <summary>The most characters one chat bubble holds.</summary>
    public const int ChatLine = 200;

    /// <summary>
    /// The fewest scrolls a starting deck may have.
    /// </summary>
    public const int MinDeck = 10;

    /// <summary>
    /// The moments a land's voice speaks at: what a party hears when the idol is
    /// laid down, when it stands last, and when an enemy's hand takes it.
    /// </summary>
    public static readonly IReadOnlyList<string> VoiceMoments =
        new[] { "start", "idolLost", "lastStand", "idolTaken" };

    /// <summary>
    /// The peoples a story may set up a battle between, or on the rival's side of
    /// one.
    /// </summary>
    public static readonly IReadOnlyList<string> Peoples = new[]
    {
        "kin", "empire", "mire", "mudo", "reavers", "tribes", "gravelocks", "none",
    };

    /// <summary>
    /// Everything wrong with a pack, named: the tree names, the scrolls, the
    /// setups, and the ids that must be unique for a read back to be one card.
    /// </summary>
    public static List<string> Check(CampaignContent content, CardDatabase cards)
    {
        // Null arguments throw at once. Every other problem is collected as text, so one call can
        // report many faults at the same time.
        if (content == null) throw new ArgumentNullException(nameof(content));
        if (cards == null) throw new ArgumentNullException(nameof(cards));
        // The same list is handed to the Checker and returned, so whatever any pass adds is what
        // the caller gets back.
        var problems = new List<string>();
        var checker = new Checker(content, cards, problems);
        // Each pass adds its own problems and none of them stops the passes that follow. A pack
        // with a broken rules.json is still checked land by land and story by story.
        checker.Rules();
        checker.Relics();
        foreach (var land in content.Lands) checker.Land(land);
        foreach (var patron in content.Patrons) checker.Patron(patron);
        checker.World();
        foreach (var story in content.Stories) checker.Story(story);
        // Runs last and over the whole pack, because one id can clash across files that the
        // earlier passes each read on their own.
        checker.UniqueIds();
        return problems;
    }

    private sealed partial class Checker
    {
        /// <summary>
        /// Read-only inputs, shared by every pass of a single Check call.
        /// </summary>
        private readonly CampaignContent content;
        private readonly CardDatabase cards;
        /// <summary>
        /// The caller's list, which every Problem call appends to.
        /// </summary>
        private readonly List<string> problems;

        public Checker(CampaignContent content, CardDatabase cards, List<string> problems)
        {
            this.content = content;
            this.cards = cards;
            this.problems = problems;
        }

        /// <summary>
        /// Problems read "where: what"; for example "lands/swamp chat: no lines".
        /// </summary>
        private void Problem(string where, string what) => problems.Add(where + ": " + what);

        /// <summary>What rules.json deals, prices and counts must be usable.</summary>
        public void Rules()
        {
            var rules = content.Rules;
            // The kinds that the stop weights can deal. A battle needs Battle or Elite, and the
            // second test needs at least one non-battle stop.
            var dealt = rules.DealtKinds();
            if (!dealt.Any(k => k == StopKind.Battle || k == StopKind.Elite))
                Problem("rules.json", "the weights deal no battles");
            if (!dealt.Any(k => k == StopKind.Camp || k == StopKind.Merchant || k == StopKind.Tavern || k == StopKind.Event))
                Problem("rules.json", "the weights deal no stops besides battles");
            if (rules.ScrollPrices.Count == 0 || rules.MerchantCopies.Count == 0 || rules.Tiers.Count == 0)
                Problem("rules.json", "scrollPrices, merchantCopies and tiers each need a value");
            // Two numbers, fewest then most. [1,3] passes. [0,2] fails because the least is under
            // 1, and [3,2] fails because the most is below the least.
            if (rules.PickCopies.Count != 2 || rules.PickCopies[0] < 1 || rules.PickCopies[1] < rules.PickCopies[0])
                Problem("rules.json", "pickCopies is the fewest copies and the most, 1 or more");
            // The idol range must also stay within MinDeck. [1,10] passes and [2,11] fails.
            if (rules.BattleIdols.Count != 2 || rules.BattleIdols[0] < 1 || rules.BattleIdols[1] < rules.BattleIdols[0] ||
                rules.BattleIdols[1] > MinDeck)
                Problem("rules.json", "battleIdols is the least idol health and the most, 1 to " + MinDeck);
            // A null roamer is allowed. Only a named one must match an encounter.
            if (rules.Roamer != null && content.Encounter(rules.Roamer) == null)
                Problem("rules.json", "roamer names no encounter: " + rules.Roamer);
        }

        /// <summary>
        /// A relic sets a shared seat up like an encounter, so each of its setups is
        /// checked the way a mode's is: what a battle's setup must hold, and that a
        /// relic works on its wearer's side (the encounter's is the rival's).
        /// </summary>
        public void Relics()
        {
            foreach (var relic in content.Relics)
            {
                // The playerSide flag makes each setup call start with "P1". The call is also
                // built against the card database.
                Setups("relics.json: " + relic.Id, relic.Setup, playerSide: true);
                // This is the non-story Effects overload with optionOwn false, so a transform, a
                // given relic or a fight in afterWin is reported here as well.
                Effects("relics.json: " + relic.Id + " afterWin", relic.AfterWin);
                // Any afterWin effect other than Mend or Gold is reported, so an empty afterWin
                // passes.
                if (relic.AfterWin.Any(e => e.Kind != RoadEffectKind.Mend && e.Kind != RoadEffectKind.Gold))
                    Problem("relics.json: " + relic.Id, "afterWin mends or pays gold");
            }
        }

        public void Land(LandDef land)
        {
            var at = "lands/" + land.Id;
            // A null backdrop name passes, and only the split marks are refused.
            PipeTextOk(at, "the backdrop's name", land.Background);

            // AllEncounters is checked here, while the count test further down looks only at
            // land.Encounters.
            foreach (var encounter in land.AllEncounters()) Encounter(at, encounter);
            foreach (var scene in land.Chat)
            {
                // Chat keys must be one of the four VoiceMoments. Each key's list needs at least
                // one line, and each line goes through ChatLineOk.
                if (!VoiceMoments.Contains(scene.Key))
                    Problem(at + " chat", "a land's voice speaks at " +
                        string.Join(", ", VoiceMoments) + ", not '" + scene.Key + "'");
                if (scene.Value.Count == 0) Problem(at + " chat " + scene.Key, "no lines");
                foreach (var line in scene.Value) ChatLineOk(at + " chat " + scene.Key, line);
            }
            if (land.Encounters.Count == 0) Problem(at, "a land needs battles");
            // An open patron's road needs at least one of this land's battles dealt to it. A land
            // with no battles skips this test, because "a land needs battles" was already reported
            // just above.
            foreach (var patron in content.Patrons.Where(p =>
                p.Open && land.Encounters.Count > 0 && !land.Encounters.Any(e => e.DealtTo(p.Id))))
                Problem(at, "no battle is dealt on " + patron.Id + "'s road (its battles' patrons)");
            foreach (var tavern in land.Taverns) Tavern(at, tavern);
            foreach (var @event in land.Events) Event(at, @event);
            // Events are needed only when the rules give the Event stop a weight above zero.
            if (land.Events.Count == 0 && content.Rules.WeightOf(StopKind.Event) > 0)
                Problem(at, "the weights deal events, and the land has none");
            foreach (var name in land.MerchantScrolls) Card(at + " merchant", name);
            // Merchants may sell only relics that exist and are minor, not a boss's.
            foreach (var id in land.MerchantRelics) MinorRelic(at + " merchant", id);
        }

        public void Patron(PatronDef patron)
        {
            var at = "patrons.json: " + patron.Id;
            Card(at, patron.Card);
            if (patron.AsNemesis != null) Encounter(at + " asNemesis", patron.AsNemesis);
            // A closed patron gets only its card and nemesis checked. Story, boon, deck and pool
            // rules apply to open ones alone.
            if (!patron.Open) return;

            if (content.Story(patron.Id) == null)
                Problem(at, "an open patron needs a story (stories/" + patron.Id + ".json)");
            if (patron.Boon == null)
                Problem(at, "an open patron needs a boon");
            else
                Setups(at + " boon", patron.Boon.Setup, playerSide: true);
            // The count comes before the name check, so a deck of 9 bad names gets one size
            // problem and nine unknown-scroll problems.
            if (patron.Deck.Count < MinDeck)
                Problem(at, "the starting deck has " + patron.Deck.Count + " scrolls; the least is " + MinDeck);
            foreach (var name in patron.Deck) Card(at + " deck", name);
            // A null pool counts as empty. Each pool scroll must exist, and its colour must equal
            // the patron's faction. An unknown scroll gives only the unknown-scroll problem,
            // because Card returned null.
            foreach (var name in patron.Pool ?? [])
            {
                var c = Card(at + " pool", name);
                if (c != null && c.Color() != patron.Faction)
                    Problem(at + " pool", name + " is not of the patron's faction");
            }
        }

        /// <summary>
        /// The map is joined where the roads run together: one road reaching a tile
        /// another road passes through, between their ends. Two stops joined that way
        /// must also have a road between them.
        /// </summary>
        private void Meetings(WorldDef world)
        {
            // An adjacency map of cells, built from every non-sea road's consecutive path tiles.
            // Each tile pair is added both ways, so the walk below can go in either direction.
            var joins = new Dictionary<WorldCell, HashSet<WorldCell>>();
            foreach (var road in world.Roads.Where(r => !r.Sea))
                for (int i = 1; i < road.Path.Count; i++)
                {
                    Join(joins, road.Path[i - 1], road.Path[i]);
                    Join(joins, road.Path[i], road.Path[i - 1]);
                }
            // For each stop, a breadth-first walk goes out from its cell. It crosses open tiles
            // and halts at any other stop's cell without going past it. For example, roads A-B
            // [a,x,b] and C-D [c,x,d] share x. From A the walk reaches x, then b, c and d, so A is
            // joined to B, C and D.
            foreach (var node in world.Nodes)
            {
                var reached = new HashSet<WorldCell> { node.Cell };
                var frontier = new Queue<WorldCell>([node.Cell]);
                while (frontier.Count > 0)
                    if (joins.TryGetValue(frontier.Dequeue(), out var meets))
                        foreach (var meet in meets.Where(reached.Add))
                        {
                            var there = world.NodeAt(meet);
                            // Only cells that are not stops go onto the queue, so the walk never
                            // passes through a stop.
                            if (there == null) frontier.Enqueue(meet);
                            else if (string.CompareOrdinal(node.Id, there) < 0 &&
                                     !world.Neighbours(node.Id).Contains(there))
                                Problem("world.json " + node.Id,
                                    "a road from here meets a road to " + there + " between stops: the map shows them joined, " +
                                    "but no road leads from one to the other");
                        }
            }
        }

        private static void Join(Dictionary<WorldCell, HashSet<WorldCell>> joins, WorldCell from, WorldCell to)
        {
            // Creates the set the first time a cell is seen. Because it is a set, a segment
            // repeated on two roads adds nothing new.
            if (!joins.TryGetValue(from, out var meets)) joins[from] = meets = [];
            meets.Add(to);
        }

        /// <summary>A road's tiles: its ends are the stops it joins, its middle is open ground.</summary>
        private void Road(WorldDef world, WorldRoad road)
        {
            var at = "world.json road " + road.From + "-" + road.To;
            var from = world.Node(road.From);
            var to = world.Node(road.To);
            // Without both end stops there are no cells to compare the path with, so the road gets
            // one problem and the tile checks are skipped.
            if (from == null || to == null)
            {
                Problem(at, "a road runs between two places or slots");
                return;
            }
            // The path needs at least two tiles, and its first and last tiles must be the two
            // stops' cells.
            if (road.Path.Count < 2 || !road.Path[0].Equals(from.Cell) || !road.Path[^1].Equals(to.Cell))
                Problem(at, "the path runs from " + road.From + "'s hex to " + road.To + "'s");
            // Each step must go to a neighbouring hex. A gap is reported once for each broken
            // step.
            for (int i = 1; i < road.Path.Count; i++)
                if (!road.Path[i - 1].Neighbours().Contains(road.Path[i]))
                    Problem(at, road.Path[i - 1] + " and " + road.Path[i] + " are not next to each other");
            // Only the middle tiles are checked here, because the ends are the stops themselves.
            for (int i = 1; i < road.Path.Count - 1; i++)
            {
                var on = road.Path[i];
                bool open = world.LandAt(on) != null;
                // This reads as Sea ? open : (!open || mountain). A sea road fails on any middle
                // tile that has a land. A land road fails on a tile with no land or on a mountain.
                if (road.Sea ? open : !open || world.IsMountain(on))
                    Problem(at, on + (road.Sea ? " is not sea" : " is not open ground"));
            }
        }

        public void Story(StoryDef story)
        {
            var at = "stories/" + story.Patron;
            if (content.Patron(story.Patron) == null)
                Problem(at, "no patron '" + story.Patron + "'");
            Place(at + " start", story.Start);
            Place(at + " seat", story.Seat);
            // OpenGoals may equal the goal count but not go above it. For example, 3 goals needed
            // out of 2 fails.
            if (story.OpenGoals > story.Goals.Count)
                Problem(at, "the seat opens after " + story.OpenGoals + " goals, but there are " + story.Goals.Count);
            // Each owner entry names a place and one of the listed Peoples. "none" counts as a
            // people.
            foreach (var (id, people) in story.Owners)
            {
                Place(at + " owners", id);
                if (!Peoples.Contains(people)) Problem(at + " owners", "'" + people + "' is not a people");
            }
            if (story.Endings.Count == 0) Problem(at, "a story needs an ending");
            // Goal, beat and ending ids must each be unique within this story. The where text
            // carries the story's path.
            Duplicates(at + " goal", story.Goals.Select(g => g.Id));
            // Goal text can name places in braces, and each name is checked by Mentions.
            foreach (var goal in story.Goals) Mentions(at + " goal " + goal.Id, goal.Text);
            Duplicates(at + " beat", story.Beats.Select(b => b.Id));
            Duplicates(at + " ending", story.Endings.Select(e => e.Id));
            foreach (var beat in story.Beats)
            {
                var here = at + " " + beat.Id;
                if (beat.Trigger == BeatTrigger.Start && beat.Choices.Count > 0)
                    Problem(here, "a start beat asks nothing: the road begins with the choice of a gift");
                // Arrive and win beats need a place that exists. Any other trigger must leave At
                // null.
                if (beat.Trigger == BeatTrigger.Arrive || beat.Trigger == BeatTrigger.Win)
                    Place(here, beat.At);
                else if (beat.At != null)
                    Problem(here, "a " + beat.Trigger.ToString().ToLowerInvariant() + " beat has no place");
                if (beat.Lines.Count == 0 && beat.Choices.Count == 0) Problem(here, "a beat says something");
                Conditions(story, here, beat.When);
                Effects(story, here, beat.Effects);
                foreach (var choice in beat.Choices)
                {
                    Conditions(story, here + " '" + choice.Label + "'", choice.When);
                    Effects(story, here + " '" + choice.Label + "'", choice.Effects);
                    // A choice marked Later is kept for the next visit to the place, so only an
                    // arrive beat may have one, and it may not start a fight.
                    if (choice.Later && beat.Trigger != BeatTrigger.Arrive)
                        Problem(here + " '" + choice.Label + "'", "only an arrive beat asks again later, on the next visit to its place");
                    if (choice.Later && choice.Effects.Any(e => e.Kind == RoadEffectKind.Fight))
                        Problem(here + " '" + choice.Label + "'", "an answer for later starts no fight");
                    // A choice that gives a relic must resolve at once. It cannot be Later, and it
                    // cannot also fight or offer a scroll.
                    if (choice.Effects.Any(e => e.Kind == RoadEffectKind.GiveRelic) &&
                        (choice.Later || choice.Effects.Any(e => e.Kind == RoadEffectKind.Fight ||
                            e.Kind == RoadEffectKind.Scroll || e.Kind == RoadEffectKind.RandomScroll)))
                        Problem(here + " '" + choice.Label + "'", "an answer that asks for a relic is not for later, and starts no fight and offers no scroll");
                }
                if (beat.Effects.Any(e => e.Kind == RoadEffectKind.GiveRelic))
                    Problem(here, "a relic is given in an answer, which the player can decline, not in a beat's own effects");
                if (beat.Choices.Count > 0)
                {
                    if (beat.Effects.Any(e => e.Kind == RoadEffectKind.Scroll || e.Kind == RoadEffectKind.RandomScroll))
                        Problem(here, "a beat that offers a scroll asks nothing: put the scroll in an answer");
                    // If every choice has a condition, a player could meet none of them. At least
                    // one choice must have an empty When.
                    if (beat.Choices.All(c => c.When.Count > 0))
                        Problem(here, "one of a beat's choices can always be taken");
                }
            }
            // Each ending must be named by an Ending effect listed directly on some beat or one of
            // its choices. Effects nested inside a chance's win or lose lists are not searched
            // here.
            foreach (var ending in story.Endings)
                if (!story.Beats.Any(b => b.Choices.SelectMany(c => c.Effects).Concat(b.Effects)
                    .Any(e => e.Kind == RoadEffectKind.Ending && e.Name == ending.Id)))
                    Problem(at + " ending " + ending.Id, "no beat chooses it");
            // The seat needs a beat whose own effects, or whose choices' effects, include a Fight.
            // The test compares At with the seat id exactly.
            if (!story.Beats.Any(b => b.At == story.Seat && b.Choices.SelectMany(c => c.Effects).Concat(b.Effects)
                .Any(e => e.Kind == RoadEffectKind.Fight)))
                Problem(at, "no beat at the seat starts the final battle");
            // Battle setups are the rival's side, so playerSide is false. Their place and their
            // conditions are checked the same way a beat's are.
            foreach (var rule in story.BattleSetups)
            {
                Place(at + " battleSetups", rule.At);
                Conditions(story, at + " battleSetups " + rule.At, rule.When);
                Setups(at + " battleSetups " + rule.At, rule.Setup, playerSide: false);
            }
        }

        private void Place(string where, string id)
        {
            // A missing world.json makes every place lookup fail, so each place is then reported
            // as missing.
            if (content.World?.Place(id) == null) Problem(where, "no place '" + id + "' in world.json");
        }

        private void Mentions(string where, string text)
        {
            // Scans for each '{' in turn and resumes after its '}'. Null text does nothing. In
            // "{ford|the old ford}", the text before '|' ("ford") is the place checked.
            for (int i = 0; text != null && (i = text.IndexOf('{', i)) >= 0;)
            {
                int close = text.IndexOf('}', i);
                // An unclosed brace gives one problem and ends the scan, so any mentions after it
                // are not checked.
                if (close < 0) { Problem(where, "a '{' without its '}'"); return; }
                Place(where, text.Substring(i + 1, close - i - 1).Split('|')[0]);
                i = close + 1;
            }
        }

        /// <summary>
        /// Conditions are matched by kind string. A kind not listed here passes without a check.
        /// </summary>
        private void Conditions(StoryDef story, string where, IEnumerable<StoryCondition> conditions)
        {
            foreach (var c in conditions)
                switch (c.Kind)
                {
                    case "owner": Place(where, c.Name); if (!Peoples.Contains(c.Value)) Problem(where, "'" + c.Text + "': " + c.Value + " is not a people"); break;
                    case "visited":
                    // Visited and won are looked up through World.Node, the same lookup Road uses
                    // for its ends, and not through Place.
                    case "won": if (content.World?.Node(c.Name) == null) Problem(where, "'" + c.Text + "': no place '" + c.Name + "'"); break;
                    // "before" names two places, and both must exist.
                    case "before": Place(where, c.Name); Place(where, c.Value); break;
                    case "goal": if (story.Goals.All(g => g.Id != c.Name)) Problem(where, "'" + c.Text + "': no goal '" + c.Name + "'"); break;
                    case "ending": if (story.Ending(c.Name) == null) Problem(where, "'" + c.Text + "': no ending '" + c.Name + "'"); break;
                    case "relic": if (content.Relic(c.Name) == null) Problem(where, "'" + c.Text + "': no relic '" + c.Name + "'"); break;
                    case "enemy":
                    case "ally":
                        if (!Peoples.Contains(c.Name)) Problem(where, "'" + c.Text + "': " + c.Name + " is not a people");
                        break;
                }
        }

        private void Effects(StoryDef story, string where, IEnumerable<RoadEffect> effects)
        {
            foreach (var e in effects)
                switch (e.Kind)
                {
                    // Transforms belong to taverns and events, so any transform in a story is
                    // reported.
                    case RoadEffectKind.Transform: Problem(where, "a transform is a tavern's or an event's option, not a story's"); break;
                    case RoadEffectKind.Owner: Place(where, e.Name); if (!Peoples.Contains(e.Target)) Problem(where, "'" + e.Target + "' is not a people"); break;
                    case RoadEffectKind.Reveal: Place(where, e.Name); break;
                    case RoadEffectKind.Ally:
                    case RoadEffectKind.Enemy: if (!Peoples.Contains(e.Name)) Problem(where, "'" + e.Name + "' is not a people"); break;
                    case RoadEffectKind.Goal: if (story.Goals.All(g => g.Id != e.Name)) Problem(where, "no goal '" + e.Name + "'"); break;
                    case RoadEffectKind.Note: if (story.Goals.All(g => g.Id != e.Name)) Problem(where, "no goal '" + e.Name + "'"); Mentions(where, e.Target); break;
                    case RoadEffectKind.Ending: if (story.Ending(e.Name) == null) Problem(where, "no ending '" + e.Name + "'"); break;
                    case RoadEffectKind.Fight: if (content.Encounter(e.Name) == null) Problem(where, "no encounter '" + e.Name + "'"); break;
                    case RoadEffectKind.Battle: Place(where, e.Name); if (content.Encounter(e.Target) == null) Problem(where, "no encounter '" + e.Target + "'"); break;
                    // "minor" stands for a relic chosen when given, so it skips the lookup. Any
                    // other name must be a real relic, major or minor.
                    case RoadEffectKind.Relic: if (e.Name != "minor" && content.Relic(e.Name) == null) Problem(where, "no relic '" + e.Name + "'"); break;
                    case RoadEffectKind.Scroll: Card(where, e.Name); break;
                    // A chance's branches are checked as effects in their own right, and a given
                    // relic in either branch is reported first.
                    case RoadEffectKind.Chance:
                        if (e.Win.Concat(e.Lose).Any(c => c.Kind == RoadEffectKind.GiveRelic)) Problem(where, "a relic is given as an answer's own effect, not by chance");
                        Effects(story, where, e.Win);
                        Effects(story, where, e.Lose);
                        break;
                }
        }

        private void Encounter(string where, EncounterDef e)
        {
            var at = where + " " + e.Id;
            // An empty deck is reported, and each named scroll is checked on its own.
            if (e.Deck.Count == 0) Problem(at, "the opponent needs a deck");
            foreach (var name in e.Deck) Card(at + " deck", name);
            foreach (var name in e.ExtraOffer) Card(at + " extraOffer", name);
            if (e.Relic != null && content.Relic(e.Relic) == null)
                Problem(at, "unknown relic '" + e.Relic + "'");
            // Every listed patron id must exist. Each unknown id gets its own problem.
            foreach (var id in e.Patrons.Where(p => content.Patron(p) == null))
                Problem(at + " patrons", "unknown patron '" + id + "'");
            // Encounter setups are the rival's side, so there is no P1 rule here. Each call is
            // still built against the cards.
            Setups(at, e.Setup, playerSide: false);
            PipeTextOk(at, "an outfit's name", e.Outfit);
            PipeTextOk(at, "the opponent's name", e.Opponent);
            // Briefing and parting lines are checked only for length. Null ones are skipped.
            foreach (var line in new[] { e.Allies, e.Parting }.Where(t => t != null))
                if (line.Length > ChatLine)
                    Problem(at, "a briefing's or parting's line keeps to " + ChatLine + " characters: '" + line + "'");
            foreach (var scene in e.Chat)
            {
                // Encounter chat keys come from SaySetup.Moments, not VoiceMoments. Each key holds
                // a single line, and that line is checked with the ChatLineOk rules.
                if (!SaySetup.Moments.Contains(scene.Key))
                    Problem(at + " chat", "no moment '" + scene.Key + "' (" + string.Join(", ", SaySetup.Moments) + ")");
                ChatLineOk(at + " chat " + scene.Key, scene.Value);
            }
        }

        /// <summary>A label the decks are string-split on keeps none of their marks.</summary>
        private void PipeTextOk(string at, string what, string text)
        {
            // Null text passes. Any backslash or round bracket fails.
            if (text != null && text.IndexOfAny(['\\', '(', ')']) >= 0)
                Problem(at, what + " can't hold '\\', '(' or ')': '" + text + "'");
        }

        private void ChatLineOk(string at, string line)
        {
            // Stops at the first rule broken, in this order: empty, too long, marks. A
            // 250-character line with a bracket gives only the length problem.
            if (string.IsNullOrWhiteSpace(line)) { Problem(at, "an empty line"); return; }
            if (line.Length > ChatLine)
            {
                Problem(at, "the line has " + line.Length + " characters; a line keeps to " + ChatLine);
                return;
            }
            if (line.IndexOfAny(['\\', '(', ')']) >= 0)
                Problem(at, "a line can't hold '\\', '(' or ')': '" + line + "'");
        }

        private void Tavern(string where, TavernDef tavern)
        {
            var at = where + " tavern " + tavern.Id;
            // An empty tavern gets this one problem. AlwaysOpen skips empty option lists so that
            // the problem is not reported twice.
            if (tavern.Options.Count == 0) Problem(at, "a tavern offers at least one choice");
            AlwaysOpen(at, tavern);
            // Words are runs between spaces and newlines only. "Ale  is\ncheap" counts 3, and a
            // tab does not split a word.
            int words = tavern.Text.Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries).Length;
            if (words > TavernWords) Problem(at, "the scene has " + words + " words; a tavern keeps to " + TavernWords);
            foreach (var option in tavern.Options)
            {
                // Tavern choices may not fight or carry a win prize.
                if (option.Fight != null || option.Win.Count > 0)
                    Problem(at + " '" + option.Label + "'", "a tavern's choice starts no battle ('fight', 'win'); an event's does");
                // Option effects allow transforms because optionOwn is true. The rest of the
                // effect rules still apply.
                Effects(at, option.Effects, optionOwn: true);
            }
        }

        private void AlwaysOpen(string at, TavernDef stop)
        {
            // At least one option must cost 0 and need no card, so the player can always leave.
            // Options that cost 1 gold, or are free but need a card, do not count.
            if (stop.Options.Count > 0 && !stop.Options.Any(o => o.Cost == 0 && !o.NeedsCard))
                Problem(at, "no choice is always open (free, and needing no scroll to transform): the player must choose before the road goes on");
        }

        private void Event(string where, TavernDef e)
        {
            var at = where + " event " + e.Id;
            // Events need at least two choices, where taverns need one.
            if (e.Options.Count < 2) Problem(at, "an event offers at least two choices");
            AlwaysOpen(at, e);
            int words = e.Text.Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries).Length;
            if (words > TavernWords) Problem(at, "the scene has " + words + " words; an event keeps to " + TavernWords);
            foreach (var option in e.Options)
            {
                if (string.IsNullOrWhiteSpace(option.About))
                    Problem(at + " '" + option.Label + "'", "an event's choice tells what it trades ('about')");
                // A win list is a battle's prize, so it needs a fight to be won from.
                if (option.Win.Count > 0 && option.Fight == null)
                    Problem(at + " '" + option.Label + "'", "'win' is the prize of a battle; the choice has no 'fight'");
                Effects(at, option.Effects, optionOwn: true);
                // Win effects are checked as a prize with optionOwn false, so a transform in a
                // prize is reported.
                Effects(at, option.Win);
            }
        }

        /// <summary>
        /// This is the non-story rule set. Given relics and fights are always reported, and
        /// transforms only outside an option's own list.
        /// </summary>
        private void Effects(string at, IEnumerable<RoadEffect> effects, bool optionOwn = false)
        {
            foreach (var e in effects)
            {
                if (e.Kind == RoadEffectKind.Transform && !optionOwn)
                    Problem(at, "a transform is an option's own effect, not a chance's, a prize's or a relic's");
                if (e.Kind == RoadEffectKind.GiveRelic)
                    Problem(at, "a relic is given only in a story's answer");
                if (e.Kind == RoadEffectKind.Fight)
                    Problem(at, "a battle starts in a story's beat or an event's 'fight', not as an effect here");
                // Scrolls must exist. A named relic must exist and be minor, while "minor" itself
                // skips the lookup.
                if (e.Kind == RoadEffectKind.Scroll)
                    Card(at, e.Name);
                else if (e.Kind == RoadEffectKind.Relic && e.Name != "minor")
                    MinorRelic(at, e.Name);
                else if (e.Kind == RoadEffectKind.Chance)
                {
                    Effects(at, e.Win);
                    Effects(at, e.Lose);
                }
            }
        }

        private void MinorRelic(string at, string id)
        {
            var relic = content.Relic(id);
            // An unknown relic is reported. A major relic is refused in places that give minor
            // ones.
            if (relic == null) Problem(at, "unknown relic '" + id + "'");
            else if (relic.Major) Problem(at, "'" + id + "' is a boss's relic; merchants, taverns and events give minor ones");
        }

        private CardType Card(string at, string name)
        {
            // A null name skips the lookup and is reported as an unknown scroll with an empty
            // name.
            var c = name == null ? null : cards.FindByNameNoThrow(name);
            if (c == null) Problem(at, "unknown scroll '" + name + "'");
            // The card is returned so that callers such as the patron pool can check it further.
            // It is null whenever a problem was added.
            return c;
        }

        /// <summary>
        /// Builds each call the way a match will, so a pick outside the board or a
        /// card the board doesn't have fails the build instead of the night.
        /// </summary>
        private void Setups(string at, IReadOnlyList<SetupCall> calls, bool playerSide)
        {
            foreach (var call in calls)
            {
                // On the player's side, the first argument must be the string "P1". A call with no
                // arguments, or with a non-string first argument, fails.
                if (playerSide && !(call.Args.Count > 0 && call.Args[0] is string side && side == "P1"))
                    Problem(at, call.Name + ": a relic or boon is for the player's side (P1)");
                // Each call is built into a SetupMap against the real cards and then discarded.
                // Only argument, invalid-operation and format exceptions are turned into problems.
                // Any other exception leaves Check and reaches the caller.
                try { new SetupMap(call.ToCode(), cards); }
                catch (Exception e) when (e is ArgumentException or InvalidOperationException or FormatException)
                { Problem(at, call.ToCode() + ": " + e.Message); }
            }
        }

        public void UniqueIds()
        {
            Duplicates("encounter", content.AllEncounters().Select(e => e.Id));
            Duplicates("relic", content.Relics.Select(r => r.Id));
            Duplicates("land", content.Lands.Select(l => l.Id));
            Duplicates("patron", content.Patrons.Select(p => p.Id));
            // Taverns and events share one id space across all lands. A tavern and an event with
            // the same id in two lands clash.
            Duplicates("tavern or event", content.Lands.SelectMany(l => l.Taverns.Concat(l.Events)).Select(t => t.Id));
        }

        private void Duplicates(string what, IEnumerable<string> ids)
        {
            // Grouping is ordinal and case-sensitive, so "Ford" and "ford" differ. An id used
            // three times is reported once.
            foreach (var id in ids.GroupBy(i => i, StringComparer.Ordinal).Where(g => g.Count() > 1).Select(g => g.Key))
                Problem("content", "the " + what + " id '" + id + "' is used more than once");
        }
    }
}
