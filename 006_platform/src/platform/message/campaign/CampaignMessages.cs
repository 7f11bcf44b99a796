/*
 * Builds the campaign as the client receives it, from a CampaignService and a profile id.
 * CampaignView.For reads the player's record, the road in hand and the kept scrolls, then hands
 * the road to CampaignRoadView.For. That method copies the road's plain state and fills only the
 * sections that the road's Status calls for: map nodes, roamer, stop, battle, gift, tithe, reward
 * or ending. Stop, Rest, Transform, Wares and Story all build their entries through Choice, which
 * gives each one an id string such as "rest", "item:0", "option:2" or "answer:1", and a reason
 * only when it is disabled. CampaignStart takes a road up by passing its patron to the service's
 * Start through Act.
 */
using battle;
using platform.message;
using platform.model.entity.avatar;
using CallersBane.Gameplay;
using CallersBane.Server.Campaign;

namespace platform.message.campaign
{
    // The campaign as the client sees it: the patrons to choose from, the player's record,
    // and the road in hand.
    public class CampaignView
    {
        /// <summary>
        /// One entry per patron in service.Patrons, in that order, each carrying the kept scrolls
        /// that the engine lets that patron take.
        /// </summary>
        public CampaignPatronView[] patrons;
        /// <summary>
        /// Copied from the player's record, as is fulfilled.
        /// </summary>
        public int roads;
        public int fulfilled;
        public CampaignRoadView road;    // the road in hand, when there is one

        /// <summary>
        /// Kept scrolls are only offered when no road is in hand, so kept is empty whenever road is
        /// set. The road view, and with it the roamer, is null when there is no road.
        /// </summary>
        public static CampaignView For(CampaignService service, int profileId)
        {
            var record = service.RecordOf(profileId);
            var road = service.RoadOf(profileId);
            // With a road in hand, the patrons are offered without any kept scrolls.
            var kept = road != null ? System.Array.Empty<int>() : service.KeptFor(profileId);
            var view = new CampaignView
            {
                patrons = System.Linq.Enumerable.ToArray(
                    System.Linq.Enumerable.Select(service.Patrons,
                        patron => new CampaignPatronView(patron, service.Engine.Cards,
                            System.Linq.Enumerable.ToArray(service.Engine.KeptFor(patron, kept))))),
                roads = record.Roads,
                fulfilled = record.Fulfilled,
                road = road == null ? null : CampaignRoadView.For(service.Engine, road),
            };
            // The roamer's avatar is looked up by the roaming encounter's outfit.
            var roamer = view.road?.roamer;
            // The outfit is null when the rules' roamer encounter is unknown or has no outfit, and
            // then the avatar stays null.
            var outfit = service.Engine.Content.Encounter(service.Engine.Rules.Roamer)?.Outfit;
            if (roamer != null && outfit != null)
                roamer.avatar = AvatarOutfitEntity.FindByName(outfit);
            return view;
        }
    }

    public class CampaignRoamerView
    {
        /// <summary>
        /// Taken from road.Roamer, only while the road is not over and the roamer encounter exists.
        /// </summary>
        public string at;          // the node the roaming opponent waits on
        public string name;
        /// <summary>
        /// The text of BattlePipeWriter.Difficulty for this road and the roaming encounter.
        /// </summary>
        public string difficulty;
        public AvatarOutfitEntity avatar;
    }

    public class CampaignRoadView
    {
        public long id;
        public string patron;
        public string state;       // the RoadStatus, as the client reads it
        public string at;
        public int gold;
        public int[] idols;
        public int[] deck;
        public string[] factions;  // the patron's faction and the colours of the deck
        public CampaignRelicView boon;
        public CampaignRelicView[] relics;
        public CampaignNodeView[] nodes;
        public CampaignGoalView[] goals;
        public CampaignStoryView story;
        public CampaignStopView stop;
        public CampaignBattleView battle;
        /// <summary>
        /// Set only while the road is in PICK, and null in every other state, as is offerCopies.
        /// </summary>
        public int[] offer;
        public int[] offerCopies;
        public CampaignRewardView reward;
        /// <summary>
        /// Pairs of a deck card id and its stronger kin's id. It is filled only at a stop where
        /// some choice needs a card, and cards with no kin are left out.
        /// </summary>
        public CampaignKinView[] kin;
        public CampaignEndView end;
        public CampaignRelicView[] gift;
        public CampaignRelicView[] tithe;
        public CampaignRoamerView roamer;

        /// <summary>
        /// Fills the plain fields first, then adds sections by state. Nodes and the roamer are
        /// added while the road is not over, stop, battle, gift, tithe and reward each only in
        /// their own Status, and end only once IsOver holds.
        /// </summary>
        public static CampaignRoadView For(RoadEngine engine, Road road)
        {
            var content = engine.Content;
            var patron = content.Patron(road.Patron);
            var story = content.Story(road.Patron);
            // factions puts the patron's faction first, then each deck card's colour, drops nulls
            // from unknown cards or a missing patron, and keeps the first of each duplicate. A
            // patron of X with cards coloured Y, X and one unknown card gives ["X", "Y"]. Relic
            // ids the content does not know are dropped, and goals are empty without a story.
            var view = new CampaignRoadView
            {
                id = road.Id,
                patron = road.Patron,
                state = road.Status.ToString(),
                at = road.At,
                gold = road.Gold,
                idols = System.Linq.Enumerable.ToArray(road.Idols),
                deck = System.Linq.Enumerable.ToArray(road.Deck),
                factions = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(
                    System.Linq.Enumerable.Distinct(
                        System.Linq.Enumerable.Where(
                            System.Linq.Enumerable.Concat<ResourceType?>(new[] { patron?.Faction },
                                System.Linq.Enumerable.Select(road.Deck,
                                    c => engine.Cards.Find(c)?.Color())),
                            f => f.HasValue)),
                    f => f.ToString())),
                boon = patron?.Boon == null ? null : new CampaignRelicView(patron.Boon),
                relics = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(
                    System.Linq.Enumerable.Where(
                        System.Linq.Enumerable.Select(road.Relics, content.Relic),
                        r => r != null),
                    r => new CampaignRelicView(r))),
                goals = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(
                    story?.Goals ?? new StoryGoal[0], g => Goal(road, g))),
                story = Story(engine, road, story),
                offer = road.Status == RoadStatus.PICK ? System.Linq.Enumerable.ToArray(road.Offer) : null,
                offerCopies = road.Status == RoadStatus.PICK ? System.Linq.Enumerable.ToArray(road.OfferCopies) : null,
            };

            // The map, and the roamer on it.
            if (!road.IsOver && content.World != null)
                view.nodes = Nodes(engine, road);
            // The roamer is shown only when the road is not over, has a roamer node, and the
            // rules' roamer encounter exists.
            var roaming = content.Encounter(content.Rules.Roamer);
            if (!road.IsOver && road.Roamer != null && roaming != null)
                view.roamer = new CampaignRoamerView
                {
                    at = road.Roamer,
                    name = roaming.Opponent,
                    difficulty = new BattlePipeWriter(content, engine.Cards).Difficulty(road, roaming).ToString(),
                };
            // Stop is built only when the road is in STOP and holds a stop, so Stop can read
            // road.Stop without a null check.
            if (road.Status == RoadStatus.STOP && road.Stop != null)
            {
                view.stop = Stop(engine, road);
                // When a choice needs a card: the scrolls of the deck that have a stronger kin.
                if (System.Linq.Enumerable.Any(view.stop.choices, c => c.needsCard))
                    view.kin = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(
                        System.Linq.Enumerable.Select(System.Linq.Enumerable.Distinct(road.Deck),
                            c => new CampaignKinView { from = c, to = engine.KinOf(road, c)?.Id ?? 0 }),
                        k => k.to != 0));
            }
            // The battle view needs both the FIGHT status and a battle on the road.
            if (road.Status == RoadStatus.FIGHT && road.Battle != null)
                view.battle = Battle(engine, road);
            // Gift relic ids the content does not know are left out.
            if (road.Status == RoadStatus.GIFT)
                view.gift = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(
                    System.Linq.Enumerable.Where(
                        System.Linq.Enumerable.Select(road.Gift, content.Relic),
                        r => r != null),
                    r => new CampaignRelicView(r)));
            if (road.Status == RoadStatus.TITHE)
            {
                // The relics the engine allows to be given up in a tithe, each shown as it is.
                var givable = engine.Givable(road);
                view.tithe = System.Linq.Enumerable.ToArray(
                    System.Linq.Enumerable.Select(givable, r => new CampaignRelicView(r)));
            }
            // The reward's relic is looked up twice, once to test and once to build, and is null
            // when its id is unknown.
            if (road.Status == RoadStatus.PICK && road.Reward != null)
                view.reward = new CampaignRewardView
                {
                    title = road.Reward.Title,
                    gold = road.Reward.Gold,
                    lastWord = road.Reward.LastWord,
                    parting = road.Reward.Parting,
                    mended = road.Reward.Mended,
                    relic = content.Relic(road.Reward.Relic) == null
                        ? null
                        : new CampaignRelicView(content.Relic(road.Reward.Relic)),
                };
            if (road.IsOver)
            {
                // A story ending is used only on a WON road. Otherwise, or when the story has no
                // such ending, the fallback title and text follow the status, and every over
                // status other than WON or LOST reads as a broken contract.
                var ending = road.Status == RoadStatus.WON
                    ? story?.Ending(road.Story.Ending)
                    : null;
                view.end = new CampaignEndView
                {
                    outcome = road.Status.ToString(),
                    title = ending?.Title ?? (road.Status == RoadStatus.WON ? "The contract is fulfilled"
                        : road.Status == RoadStatus.LOST ? "The road ends here"
                        : "The contract is broken"),
                    text = ending?.Text
                        ?? (road.Status == RoadStatus.WON ? "The war is over, for now."
                        : road.Status == RoadStatus.LOST ? "Beaten, you take what the road has paid. The contract dies with your idols, but the contracts you bound with the creatures need not: some will follow you onto your next road."
                        : "You walk away from the contract with what it has paid so far."),
                    gold = road.EndGold,
                    wins = road.Wins,
                    goals = road.Story.Goals.Count,
                };
                // On a lost road: the scrolls that may be kept, and how many.
                if (road.Status == RoadStatus.LOST)
                {
                    // keepable lists the scrolls the engine offers from the lost road, and keepMax
                    // is the most that may be kept under the rules.
                    view.end.keepable = System.Linq.Enumerable.ToArray(engine.Keepable(road));
                    view.end.keepMax = engine.Rules.KeepScrolls;
                }
            }
            return view;
        }

        /// <summary>
        /// A goal is done when its id is in the story state's goals. An open goal shows its note in
        /// place of g.Text when one exists, and a done goal always shows g.Text.
        /// </summary>
        private static CampaignGoalView Goal(Road road, StoryGoal g)
        {
            var done = road.Story.Goals.Contains(g.Id);
            // An open goal shows the note the story has written for it, if there is one.
            return new CampaignGoalView
            {
                id = g.Id,
                title = g.Title,
                text = !done && road.Story.Notes.TryGetValue(g.Id, out var note) ? note : g.Text,
                done = done,
            };
        }

        /// <summary>
        /// The log, allies and enemies are copied from the road's story state. Answers stay empty
        /// unless the road is in STORY, and then come from the engine for the pending beat.
        /// </summary>
        private static CampaignStoryView Story(RoadEngine engine, Road road, StoryDef story)
        {
            var state = road.Story;
            var view = new CampaignStoryView
            {
                log = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(state.Log, e => new CampaignEntryView
                {
                    seq = e.Seq,
                    lines = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(e.Lines,
                        l => new CampaignLineView { speaker = l.Speaker, mood = l.Mood, text = l.Text })),
                })),
                allies = state.Allies.ToArray(),
                enemies = state.Enemies.ToArray(),
                seat = story?.Seat,
                seatOpen = WorldReach.SeatOpen(road, story),
                answers = new CampaignChoiceView[0],
            };
            // Each answer gets the id "answer:" plus its index in invariant digits, no text and no
            // price. It is enabled when possible, and its shut reason survives only when it is
            // disabled.
            if (road.Status == RoadStatus.STORY)
                view.answers = System.Linq.Enumerable.ToArray(
                    System.Linq.Enumerable.Select(engine.Answers(road, story?.Beat(state.Pending)),
                        a => Choice("answer:" + a.index.ToString(System.Globalization.CultureInfo.InvariantCulture),
                            a.choice.Label, null, 0, a.possible, engine.ShutReason(road, a.choice))));
            return view;
        }

        // The world's known nodes as the client draws them, with what is reachable now.
        private static CampaignNodeView[] Nodes(RoadEngine engine, Road road)
        {
            var content = engine.Content;
            // One writer serves every node, so each difficulty shown on the map is worked out the
            // same way.
            var writer = new BattlePipeWriter(content, engine.Cards);
            // Nothing is reachable outside MAP, so the map can be shown but not travelled.
            var reachable = road.Status == RoadStatus.MAP
                ? WorldReach.Reachable(road, content)
                : new System.Collections.Generic.HashSet<string>();
            var nodes = new System.Collections.Generic.List<CampaignNodeView>();
            // Ordinal ordering by id keeps the node order stable whatever order the content holds
            // its nodes in.
            foreach (var node in System.Linq.Enumerable.OrderBy(
                content.World.Nodes, n => n.Id, System.StringComparer.Ordinal))
            {
                var id = node.Id;
                // A node that is not known is left out entirely, not sent as hidden.
                if (!WorldReach.Known(road, content, id))
                    continue;
                // A known node out of sight shows no skirmish.
                var visible = WorldReach.InSight(road, content, id);
                var v = new CampaignNodeView
                {
                    id = id,
                    land = node.Land,
                    place = node.IsPlace,
                    seen = visible,
                    visited = road.Visited.Contains(id),
                    current = road.At == id,
                    reachable = reachable.Contains(id),
                    cleared = road.Cleared.Contains(id),
                    locked = WorldReach.Locked(road, content, id),
                };
                // Place nodes get their kind upper-cased, their name and their owner. A story
                // skirmish is shown only where the story has set one at this id and the place is
                // in sight, and it is told with its twist.
                if (node.IsPlace)
                {
                    v.kind = node.Place.Kind.ToString().ToUpperInvariant();
                    v.name = node.Place.Name;
                    v.owner = StoryCondition.OwnerOf(road, content.World, id);
                    // A skirmish the story has set at this place, told with its twist.
                    if (road.Story.Battles.TryGetValue(id, out var skirmish) && visible)
                    {
                        v.battle = true;
                        Opponent(v, content.Encounter(skirmish), writer, engine.Cards, road, true);
                    }
                }
                else if (road.Dealt.TryGetValue(id, out var pick))
                {
                    // Other nodes are described only when the road has dealt a stop on them, and
                    // otherwise carry just the flags above.
                    v.kind = pick.Kind.ToString().ToUpperInvariant();
                    v.name = StopName(content, pick);
                    // What the name cannot tell on its own: the fight waiting here, or the
                    // place behind the word.
                    Hint(v, pick, content, writer, engine.Cards, road);
                }
                nodes.Add(v);
            }
            return nodes.ToArray();
        }

        // A dealt stop's own telling on the map: the fight it holds, or the place it names.
        private static void Hint(CampaignNodeView v, DealtStop stop, CampaignContent content,
            BattlePipeWriter writer, CardDatabase cards, Road road)
        {
            // Battle and Elite stops show their opponent, with the twist only for an Elite. Tavern
            // and Event stops expose their ref, and other kinds add nothing.
            switch (stop.Kind)
            {
                case StopKind.Battle:
                case StopKind.Elite:
                    v.battle = !v.cleared; // a cleared stop holds no fight
                    Opponent(v, content.Encounter(stop.Ref), writer, cards, road,
                        stop.Kind == StopKind.Elite);
                    return;
                case StopKind.Tavern:
                case StopKind.Event:
                    v.@ref = stop.Ref;
                    return;
            }
        }

        // What an opponent's encounter is shown as, wherever it appears: the road stop
        // itself and the world's skirmishes alike.
        private static void Opponent(CampaignNodeView v, EncounterDef e, BattlePipeWriter writer,
            CardDatabase cards, Road road, bool twist)
        {
            // With no encounter found, the node keeps whatever fields it already had and gains no
            // opponent details.
            if (e == null)
                return;
            v.@ref = e.Id;
            v.opponent = e.Opponent;
            v.faction = EncounterFaction.Of(e, cards);
            v.difficulty = writer.Difficulty(road, e).ToString();
            // The twist is told only where asked for.
            if (twist)
                v.twist = e.Twist;
        }

        // What a road stop is called.
        private static string StopName(CampaignContent content, DealtStop stop)
        {
            // Kinds not named here, such as battles, take their encounter's name and fall back to
            // the kind's own name when the encounter is unknown.
            switch (stop.Kind)
            {
                case StopKind.Camp: return "Camp";
                case StopKind.Merchant: return "Magic Merchant";
                case StopKind.Tavern: return content.Tavern(stop.Ref)?.Title ?? "Tavern";
                case StopKind.Event: return content.Event(stop.Ref)?.Title ?? "Event";
                default: return content.Encounter(stop.Ref)?.Name ?? stop.Kind.ToString();
            }
        }

        /// <summary>
        /// The ?? binds tighter than the ?:, so a final battle pays 0 gold and no relic. Any other
        /// battle pays the encounter's gold, or the rules' gold for that kind when no encounter is
        /// found. fought is true once the battle's number is above zero.
        /// </summary>
        private static CampaignBattleView Battle(RoadEngine engine, Road road)
        {
            var encounter = engine.BattleEncounter(road);
            var writer = new BattlePipeWriter(engine.Content, engine.Cards);
            var final = road.Battle.Kind == StopKind.Final;
            return new CampaignBattleView
            {
                kind = road.Battle.Kind.ToString().ToUpperInvariant(),
                title = encounter?.Name,
                opponent = encounter?.Opponent,
                text = encounter?.Text,
                twist = encounter?.Twist,
                allies = encounter?.Allies,
                difficulty = encounter == null ? null : writer.Difficulty(road, encounter).ToString(),
                fought = road.Battle.Number > 0,
                @ref = encounter?.Id,
                background = encounter == null ? null : writer.Background(road, road.Battle, encounter),
                gold = final ? 0 : encounter?.Gold ?? engine.Content.Rules.GoldFor(road.Battle.Kind),
                relic = final ? null : encounter?.Relic,
            };
        }

        /// <summary>
        /// Choices are built per stop kind but sent only while the stop is not done, and cards is
        /// null when nothing is shown.
        /// </summary>
        private static CampaignStopView Stop(RoadEngine engine, Road road)
        {
            var content = engine.Content;
            var rules = content.Rules;
            var stop = road.Stop;
            var view = new CampaignStopView
            {
                kind = stop.Kind.ToString().ToUpperInvariant(),
                done = stop.Done,
                outcome = System.Linq.Enumerable.ToArray(stop.Outcome),
                cards = stop.Shown.Count > 0 ? System.Linq.Enumerable.ToArray(stop.Shown) : null,
            };
            var choices = new System.Collections.Generic.List<CampaignChoiceView>();
            var damaged = road.Damaged;
            // Worked out once and shared by the town, camp and merchant transform choices.
            var transformable = System.Linq.Enumerable.Any(road.Deck, c => engine.KinOf(road, c) != null);
            // The town's title comes from the world place at the stop's node, falling back to
            // "Town".
            var where = engine.World?.Place(stop.Node)?.Name;
            switch (stop.Kind)
            {
                case StopKind.Town:
                    view.title = where ?? "Town";
                    view.text = "Warm food, a roof and a market. Rest here, and a lost battle sends you back to these walls.";
                    choices.Add(Rest(stop, road, rules.TownMend, false));
                    Wares(engine, road, stop, choices);
                    choices.Add(Transform(rules.TransformPrice, road, transformable));
                    break;

                case StopKind.Camp:
                    view.title = "Camp";
                    view.text = "The fire is low and the night is long. For once, nothing on the road is looking for you. Rest by the fire, or let it work on a scroll: there is time for one or the other.";
                    // The camp rest can be taken only once per camp, and its transform costs
                    // nothing. Once RoadEngine.CampDone holds for this node, both are disabled
                    // with one shared reason, which is set after Choice so it is not dropped.
                    var fireRest = Rest(stop, road, rules.CampMend, once: true);
                    var fireWork = Transform(0, road, transformable);
                    if (RoadEngine.CampDone(road, stop.Node))
                    {
                        fireRest.enabled = fireWork.enabled = false;
                        fireRest.reason = fireWork.reason = "This camp's fire has done its work.";
                    }
                    choices.Add(fireRest);
                    choices.Add(fireWork);
                    break;

                case StopKind.Merchant:
                    view.title = "Magic Merchant";
                    view.text = "A magic merchant of " + (engine.World?.Land(engine.World.Node(stop.Node)?.Land)?.Name ?? "the road") + " unrolls spells and enchantments, and nothing else. Everything has a price; the price is in gold.";
                    Wares(engine, road, stop, choices);
                    // Mend is enabled only when an idol is damaged and gold covers the price. The
                    // whole-idols reason wins over the gold reason.
                    choices.Add(Choice("mend", "Mend the idols", "+" + rules.MendAmount + " health, the most worn first",
                        rules.MendPrice, damaged && road.Gold >= rules.MendPrice,
                        !damaged ? "The idols are whole." : road.Gold < rules.MendPrice ? "Not enough gold" : null));
                    choices.Add(Transform(rules.TransformPrice, road, transformable));
                    break;

                case StopKind.Tavern:
                case StopKind.Event:
                    var place = stop.Kind == StopKind.Event ? content.Event(stop.Ref) : content.Tavern(stop.Ref);
                    view.title = place?.Title ?? (stop.Kind == StopKind.Event ? "Event" : "Tavern");
                    view.text = place?.Text;
                    // With no event or tavern found, the loop adds no choices.
                    for (var i = 0; place != null && i < place.Options.Count; i++)
                    {
                        var option = place.Options[i];
                        // Gold is checked before the need for a card. An option costing 30 with 20
                        // gold reads "Not enough gold" even when no scroll has a kin.
                        var reason = road.Gold < option.Cost
                            ? "Not enough gold"
                            : option.NeedsCard && !System.Linq.Enumerable.Any(road.Deck, c => engine.KinOf(road, c) != null)
                                ? "No scroll of the deck can grow stronger."
                                : null;
                        choices.Add(Choice("option:" + i.ToString(System.Globalization.CultureInfo.InvariantCulture),
                            option.Label, option.About, option.Cost, reason == null, reason, option.NeedsCard));
                    }
                    break;
            }
            view.choices = stop.Done ? new CampaignChoiceView[0] : choices.ToArray();
            return view;
        }

        // Resting, at a camp or in a town: `once` marks the camp's rest, taken once per camp.
        private static CampaignChoiceView Rest(RoadStop stop, Road road, int amount, bool once)
        {
            // A rest counts as used when "rest" is in the stop's used set or, for a camp, when the
            // road has cleared "rest@" plus the node. Rest is enabled only when unused and an idol
            // is damaged, and the used reason takes precedence.
            var used = stop.Used.Contains("rest") || (once && road.Cleared.Contains("rest@" + stop.Node));
            return Choice("rest", "Rest", "+" + amount + " health, the most worn first", 0,
                !used && road.Damaged, used ? "You have rested here." : "Your idols are whole.");
        }

        // Having a scroll worked on, at a camp, in a town or at the merchant's.
        private static CampaignChoiceView Transform(int price, Road road, bool possible)
        {
            // At a camp the price is 0, so afford holds whenever gold is not negative. The
            // missing-kin reason is shown before the gold reason.
            var afford = road.Gold >= price;
            return Choice("transform", "Transform a scroll", "One copy becomes its stronger kin", price,
                possible && afford,
                !possible ? "No scroll of the deck can grow stronger." : afford ? null : "Not enough gold",
                needsCard: true);
        }

        // The wares a town or a merchant sells.
        private static void Wares(RoadEngine engine, Road road, RoadStop stop, System.Collections.Generic.List<CampaignChoiceView> choices)
        {
            var content = engine.Content;
            // Item ids are "item:" plus the index in stop.Items. A non-relic item's Ref is parsed
            // as an invariant integer card id, and an unknown ware is named "?" and carries card
            // 0. Sold is reported before the lack of gold.
            for (var i = 0; i < stop.Items.Count; i++)
            {
                var item = stop.Items[i];
                var relic = item.IsRelic ? content.Relic(item.Ref) : null;
                var card = item.IsRelic ? null : engine.Cards.Find(System.Int32.Parse(item.Ref, System.Globalization.CultureInfo.InvariantCulture));
                var afford = road.Gold >= item.Price;
                var name = relic?.Name ?? card?.Name ?? "?";
                var choice = Choice("item:" + i.ToString(System.Globalization.CultureInfo.InvariantCulture), name,
                    relic?.Text, item.Price, !item.Sold && afford,
                    item.Sold ? "Sold" : afford ? null : "Not enough gold");
                choice.card = card?.Id ?? 0;
                choice.copies = item.Copies;
                choice.relic = relic?.Id;
                choices.Add(choice);
            }
        }

        /// <summary>
        /// The reason is cleared whenever the choice is enabled, so callers can pass the reason
        /// that applies when it is disabled without testing enabled themselves.
        /// </summary>
        private static CampaignChoiceView Choice(string id, string label, string text, int price,
            bool enabled, string reason, bool needsCard = false) =>
            new CampaignChoiceView
            {
                id = id,
                label = label,
                text = text,
                price = price,
                enabled = enabled,
                reason = enabled ? null : reason,
                needsCard = needsCard,
            };
    }

    public class CampaignStopView
    {
        public string kind;
        public string title;
        public string text;
        public bool done;
        public string[] outcome;
        public CampaignChoiceView[] choices;
        /// <summary>
        /// Null when the stop shows no cards, and never an empty array.
        /// </summary>
        public int[] cards;
    }

    public class CampaignStoryView
    {
        public CampaignEntryView[] log;
        public CampaignChoiceView[] answers;
        public string[] allies;
        public string[] enemies;
        public string seat;
        public bool seatOpen;
    }

    // Taking the road up, under the chosen patron.
    public class CampaignStart : CampaignMessage
    {
        /// <summary>
        /// The patron passed to the service's Start when this message is handled.
        /// </summary>
        public string patron;

        /// <summary>
        /// Act supplies the service and an id, and Start receives that id with this message's
        /// patron.
        /// </summary>
        public override Message Handle() => Act((service, id) => service.Start(id, patron));
    }
}
