using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CallersBane.Gameplay;

namespace CallersBane.Server.Campaign
{
    /// <summary>
    /// Runs a campaign road: its map, its stops, its battles and its story. Every random choice
    /// comes off the road's seed, so one road with one seed deals one map.
    /// </summary>
    public sealed class RoadEngine
    {
        public const string RestChoice = "rest";
        public const string MendChoice = "mend";
        public const string TransformChoice = "transform";
        public const string ChooseFirst = "Make your choice first.";
        public const string CampUsed = "This camp's fire has done its work.";
        public const string ItemChoice = "item:";
        public const string OptionChoice = "option:";
        public const string AnswerChoice = "answer:";
        public const string AnyMinorRelic = "minor";
        public const string GiftChoice = "gift:";
        public const string TitheChoice = "tithe:";
        public const string NoRelicToGive = "You have no minor relic to give.";
        public const string IdolsWhole = "Your idols are whole.";
        public const int NoElitesWithin = 4;

        public RoadEngine(CampaignContent content, CardDatabase cards,
            Func<float> goldMultiplier = null)
        {
            Content = content ?? throw new ArgumentNullException(nameof(content));
            this.cards = cards ?? throw new ArgumentNullException(nameof(cards));
            offers = new OfferBuilder(content, cards);
            Kin = new StrongerKin(cards);
            this.goldMultiplier = goldMultiplier ?? (() => 1f);
        }

        /// <summary>The authored content the engine reads.</summary>
        public CampaignContent Content { get; }

        private readonly CardDatabase cards;

        /// <summary>The card catalogue the deck draws on.</summary>
        public CardDatabase Cards => cards;

        /// <summary>The rules the content turns.</summary>
        public CampaignRules Rules => Content.Rules;
        /// <summary>The map the content walks.</summary>
        public WorldDef World => Content.World;

        private readonly OfferBuilder offers;

        /// <summary>Resolves scrolls up a chain of kin.</summary>
        public StrongerKin Kin { get; }


        /// <summary>The patron a road works under.</summary>
        public PatronDef PatronOf(Road road) =>
            Content.Patron((road ?? throw new ArgumentNullException(nameof(road))).Patron);

        /// <summary>The story written for a road's patron.</summary>
        public StoryDef StoryOf(Road road) =>
            Content.Story((road ?? throw new ArgumentNullException(nameof(road))).Patron);

        /// <summary>Starts a road at its patron's chosen place, its deck in its hand.</summary>
        public Road Start(int profileId, string patronId, long seed, long now)
            => Start(profileId, patronId, seed, now, Array.Empty<int>());

        /// <summary>
        /// Starts a road, with as many of the scrolls a road earlier bound as travel with it,
        /// Rules.KeepScrolls at most. They take the places of scrolls in the deck that opens the road.
        /// </summary>
        public Road Start(int profileId, string patronId, long seed, long now,
            IReadOnlyList<int> kept)
        {
            if (kept == null) throw new ArgumentNullException(nameof(kept));
            PatronDef patron = Content.Patron(patronId);
            StoryDef story = Content.Story(patronId);
            if (patron == null || !patron.Open || story == null || World == null)
                throw new CampaignException("That patron is not hiring yet.");
            Road road = new Road(profileId, patron.Id, seed)
                {Status = RoadStatus.MAP, StartedAt = now, At = story.Start, Gold = Rules.StartGold};
            road.Visit(story.Start);

            foreach (CardType card in patron.Deck.Select(cards.FindByNameNoThrow)
                                                 .Where(t => t != null))
                road.Deck.Add(card.Id);
            TakeKept(road, patron, KeptFor(patron, kept));
            foreach (int card in road.Deck) road.StartDeck.Add(card);
            foreach (var owner in story.Owners) road.Story.Owners[owner.Key] = owner.Value;
            Deal(road, road.NextRandom());
            road.Roamer = RoamerStart(road);

            // 'start' fires, and the gift is set out before the first move.
            RunBeats(road, BeatTrigger.Start, null);
            OfferGift(road, story);
            return road;
        }

        /// <summary>The scrolls a road earlier bound that can travel with a new road.</summary>
        public IReadOnlyList<int> KeptFor(PatronDef patron, IReadOnlyList<int> kept)
        {
            if (patron == null) throw new ArgumentNullException(nameof(patron));
            if (kept == null) throw new ArgumentNullException(nameof(kept));
            // The cap is the smaller of Rules.KeepScrolls and the patron deck size, because every
            // kept scroll has to replace a card of the deck it joins.
            int most = Math.Min(Rules.KeepScrolls,
                patron.Deck.Count(n => cards.FindByNameNoThrow(n) != null));
            // Ids the catalogue no longer knows are dropped before the cap is applied, so they
            // never use up a place.
            return kept.Where(id => cards.Find(id) != null).Take(most).ToList();
        }

        private static void TakeKept(Road road, PatronDef patron, IReadOnlyList<int> joining)
        {
            if (joining.Count == 0) return;
            JavaRandom random = road.NextRandom();
            var positions = Enumerable.Range(0, road.Deck.Count).ToList();
            foreach (int card in joining)
            {
                // Each position is taken out once it is used, so no two kept scrolls ever
                // overwrite the same card. KeptFor holds the count to the number of patron cards
                // that resolve, which is the size of this deck, so there is always a position left
                // to draw.
                int at = random.NextInt(positions.Count);
                road.Deck[positions[at]] = card;
                positions.RemoveAt(at);
            }
            road.Story.Say(new[]
            {
                new StoryLine(patron.Title, "neutral",
                    "You come with contracts of your own, I see. "
                    + (joining.Count == 1 ? "A scroll" : joining.Count + " scrolls")
                    + " from your last road join the deck.")
            });
        }
        /// <summary>
        /// The scrolls a road bound on the way: its deck, less the deck it started with.
        /// </summary>
        public IReadOnlyList<int> Keepable(Road road)
        {
            if (road == null) throw new ArgumentNullException(nameof(road));
            // An older save predates StartDeck; its starting deck is the patron's.
            Dictionary<int, int> started = (road.StartDeck.Count > 0
                    ? (IEnumerable<int>)road.StartDeck
                    : PatronOf(road)?.Deck.Select(cards.FindByNameNoThrow).Where(t => t != null)
                        .Select(t => t.Id) ?? Enumerable.Empty<int>())
                .GroupBy(c => c).ToDictionary(g => g.Key, g => g.Count());
            var keepable = new List<int>();
            foreach (int card in road.Deck)
            {
                // Each copy in the deck uses up one count of its card from the start. Only copies
                // beyond the starting count are keepable.
                if (started.TryGetValue(card, out int left) && left > 0) started[card] = left - 1;
                else keepable.Add(card);
            }
            return keepable;
        }

        /// <summary>Sets the scrolls a lost road carries home, chosen from those it bound.</summary>
        public void Keep(Road road, IReadOnlyList<int> keep)
        {
            if (road == null) throw new ArgumentNullException(nameof(road));
            // An empty choice changes nothing, whatever state the road is in.
            if (keep == null || keep.Count == 0) return;
            if (road.Status != RoadStatus.LOST)
                throw new CampaignException("Only a road that ends in a lost battle lets you keep scrolls.");
            if (keep.Count > Rules.KeepScrolls)
                throw new CampaignException("You can keep " + Rules.KeepScrolls + " scrolls at most.");
            // A count is kept for each card, so a player can never keep more copies of a scroll
            // than the road bound.
            Dictionary<int, int> allowed =
                Keepable(road).GroupBy(c => c).ToDictionary(g => g.Key, g => g.Count());
            foreach (int card in keep)
            {
                if (!allowed.TryGetValue(card, out int left) || left == 0)
                    throw new CampaignException("You can keep only scrolls this road bound.");
                allowed[card] = left - 1;
            }
            // The list is replaced as a whole only once every entry has passed the checks, so a
            // choice that fails leaves the earlier one in place.
            road.Kept.Clear();
            foreach (int card in keep) road.Kept.Add(card);
        }

        /// <summary>
        /// Sets out the minor relics a new road may take one of as a gift, none that its story
        /// names, and waits for the choice.
        /// </summary>
        private void OfferGift(Road road, StoryDef story)
        {
            if (road.Status != RoadStatus.MAP || Rules.GiftRelics < 1) return;
            // Every relic a beat or a choice names, branches of Chance effects included, is left
            // out, so the gift never hands over a relic the story means to give later.
            var named = new HashSet<string>(story.Beats
                .SelectMany(b => b.Effects.Concat(b.Choices.SelectMany(c => c.Effects)))
                .SelectMany(RelicsNamed));
            // The relics are sorted in ordinal order before the seeded draw, so a given seed
            // always sets out the same gift.
            List<RelicDef> relics = Content.Relics.Where(r => !r.Major && !named.Contains(r.Id))
                .OrderBy(r => r.Id, StringComparer.Ordinal).ToList();
            if (relics.Count == 0) return;
            JavaRandom random = road.NextRandom();
            // Each relic drawn is taken out of the list, so the gift never holds the same relic
            // twice. It holds fewer than Rules.GiftRelics when there are too few to draw from.
            while (road.Gift.Count < Rules.GiftRelics && relics.Count > 0)
            {
                int at = random.NextInt(relics.Count);
                road.Gift.Add(relics[at].Id);
                relics.RemoveAt(at);
            }
            // The road waits in GIFT only when at least one relic was set out; otherwise it stays
            // on the map.
            road.Status = RoadStatus.GIFT;
        }

        /// <summary>The relics a story promises by name, for the gift to keep clear of.</summary>
        private static IEnumerable<string> RelicsNamed(RoadEffect effect)
        {
            if (effect.Kind == RoadEffectKind.Relic && effect.Name != AnyMinorRelic)
                yield return effect.Name;
            foreach (string name in effect.Win.Concat(effect.Lose).SelectMany(RelicsNamed))
                yield return name;
        }

        /// <summary>Takes the one of the gifts the player chose.</summary>
        private static void TakeGift(Road road, string choice)
        {
            string id = choice.StartsWith(GiftChoice, StringComparison.Ordinal)
                ? choice.Substring(GiftChoice.Length) : null;
            if (id == null || !road.Gift.Contains(id))
                throw new CampaignException("Choose one of the gifts first.");
            road.Relics.Add(id);
            // Choosing one gift discards all the rest.
            road.Gift.Clear();
            road.Status = RoadStatus.MAP;
        }

        /// <summary>Makes one move from where the road stands. Pure: no IO, no clock read, no save.</summary>
        public void Move(Road road, string node)
        {
            Require(road, RoadStatus.MAP, "You can't move on now.");
            road.Reward = null;

            // Moving to the place already held does not move the road. It goes back to the stop
            // open there, or opens whatever the place has.
            if (node == road.At)
            {
                // Back to the place being left: where it was being left, no more; somewhere
                // else, what it has to offer there.
                if (road.Stop != null && road.Stop.Node == road.At)
                {
                    road.Status = RoadStatus.STOP;
                    return;
                }
                if (!Services(road))
                    throw new CampaignException("There is nothing more to do here.");
                return;
            }
            if (!WorldReach.Reachable(road, Content).Contains(node))
                throw new CampaignException(WorldReach.Locked(road, Content, node)
                    ? "Its gates are shut to you, for now." : "You can't get there from here.");
            // The old stop is dropped before the road goes anywhere, so a later return to a stop
            // cannot go back to a stop at another place.
            road.Stop = null;

            road.Story.LeftPlace();
            road.At = node;
            road.Visit(node);
            road.Story.Context = BeatTrigger.Arrive;
            // The roamer takes its step only after the player has arrived, so a step onto the
            // place just reached sets off the roamer fight at once.
            if (road.Roamer != null && road.Roamer != node) Roam(road);
            // This also catches a roamer that was already standing on the place the player moved
            // to.
            if (road.Roamer == node)
            {
                Brief(road, node, Rules.Roamer, StopKind.Roamer);
                return;
            }

            Continue(road);
        }

        /// <summary>Where a road's roamer starts: the place farthest from the road's start that it can walk to.</summary>
        private string RoamerStart(Road road)
        {
            if (Content.Encounter(Rules.Roamer) == null) return null;
            // Breadth-first from where the road starts, over the places a roamer may walk.
            var hops = new Dictionary<string, int>(StringComparer.Ordinal)
                {[road.At] = 0};
            var queue = new Queue<string>(new[] {road.At});
            while (queue.Count > 0)
            {
                string place = queue.Dequeue();
                foreach (string next in World.Neighbours(place)
                             .Where(n => Roams(n) && !hops.ContainsKey(n)))
                {
                    hops[next] = hops[place] + 1;
                    queue.Enqueue(next);
                }
            }
            int farthest = hops.Values.Max();
            // The start sits in the table at zero hops, so a farthest of zero means the start
            // reaches no place a roamer may walk, and the road then has no roamer.
            if (farthest == 0) return null;
            // The farthest, in ordinal order, drawn from the seed.
            var far = hops.Where(h => h.Value == farthest).Select(h => h.Key)
                .OrderBy(n => n, StringComparer.Ordinal).ToList();
            // The roamer's start is drawn from a generator of its own, seeded from the mixed road
            // seed, so one road seed always sets the roamer at the same place.
            return far[new JavaRandom(Mix(road.Seed)).NextInt(far.Count)];
        }

        /// <summary>The roamer takes one step to a neighbouring place, at random.</summary>
        private void Roam(Road road)
        {
            var ways = World.Neighbours(road.Roamer).Where(Roams).ToList();
            if (ways.Count > 0) road.Roamer = ways[road.NextRandom().NextInt(ways.Count)];
        }

        /// <summary>Whether the roamer may walk a node: any but a secret place.</summary>
        private bool Roams(string node)
        {
            WorldNode place = World.Node(node);
            return place != null && (!place.IsPlace || place.Place.Kind != PlaceKind.Secret);
        }

        /// <summary>Lets go of a road one does not mean to finish. Pure like the rest.</summary>
        public void Abandon(Road road, long now)
        {
            if (road == null) throw new ArgumentNullException(nameof(road));
            if (road.IsOver) throw new CampaignException("The campaign is already over.");
            End(road, RoadStatus.ABANDONED, now);
        }

        private void Continue(Road road)
        {
            road.Status = RoadStatus.MAP;
            // Beats for this moment run first, then clock beats. Each run returns false when it
            // has left the road in a fight, an offer or a question, and the place's services then
            // wait.
            if (!RunBeats(road, road.Story.Context, road.At)) return;
            if (!RunBeats(road, BeatTrigger.Clock, null)) return;
            Services(road);
        }

        /// <summary>What a road has to offer at the place it stands at: its shop, or its stop.</summary>
        private bool Services(Road road)
        {
            string node = road.At;
            WorldNode place = World.Node(node);
            // A storied battle waiting here beats every service it was placed over.
            if (road.Story.Battles.TryGetValue(node, out string battle))
            {
                Brief(road, node, battle, node == StoryOf(road)?.Seat ? StopKind.Final : StopKind.Story);
                return true;
            }
            if (place == null) return false;
            if (place.IsPlace)
            {
                if (!place.Place.Trades) return false;
                // A town's stock is drawn again each time its services open, using the road's next
                // draw.
                Open(road, new RoadStop(node, StopKind.Town, null, Stock(road, road.NextRandom(), false)));
                return true;
            }
            // A slot that was never dealt, or was already cleared, has nothing left to offer.
            if (!road.Dealt.TryGetValue(node, out DealtStop dealt) || road.Cleared.Contains(node))
                return false;
            switch (dealt.Kind)
            {
                case StopKind.Battle:
                case StopKind.Elite:
                    Brief(road, node, dealt.Ref, dealt.Kind);
                    return true;
                case StopKind.Merchant:
                    Open(road, new RoadStop(node, StopKind.Merchant, null, Stock(road, road.NextRandom(), true)));
                    return true;
                // A tavern or event whose reference the content no longer holds opens as a camp.
                case StopKind.Tavern when Content.Tavern(dealt.Ref) == null:
                case StopKind.Event when Content.Event(dealt.Ref) == null:
                    Open(road, new RoadStop(node, StopKind.Camp, null, null));
                    return true;
                default:
                    Open(road, new RoadStop(node, dealt.Kind, dealt.Ref, null));
                    return true;
            }
        }

        private static void Open(Road road, RoadStop stop)
        {
            road.Stop = stop;
            road.Status = RoadStatus.STOP;
        }

        /// <summary>Scrambles a seed.</summary>
        private static long Mix(long z)
        {
            // This is the SplitMix64 finaliser: it spreads a seed's bits so that seeds next to
            // each other give draws that bear no likeness to one another.
            z = (z ^ (long)((ulong)z >> 30)) * unchecked((long)0xbf58476d1ce4e5b9);
            z = (z ^ (long)((ulong)z >> 27)) * unchecked((long)0x94d049bb133111eb);
            return z ^ (long)((ulong)z >> 31);
        }

        /// <summary>Deals every slot of the map its kind of stop and what it holds.</summary>
        private void Deal(Road road, JavaRandom random)
        {
            WorldNode seat = World.Node(road.At);
            var bags = new Dictionary<string, Bags>(StringComparer.Ordinal);
            IReadOnlyList<StopKind> kinds = Rules.DealtKinds();
            int total = kinds.Sum(Rules.WeightOf);
            // Slots are dealt in ordinal id order with one shared generator, so the same seed and
            // the same map always deal the same stops.
            foreach (WorldNode slot in World.Slots.OrderBy(s => s.Id, StringComparer.Ordinal))
            {
                LandDef pool = Content.PoolOf(slot.Id);
                if (pool == null) continue;
                if (!bags.TryGetValue(pool.Id, out Bags bag))
                    bags[pool.Id] = bag = new Bags(pool, road.Patron, random);

                // The roll falls in [0, total), and each kind takes a span as wide as its weight.
                // With Battle 5 and Camp 2 (total 7), a roll of 6 misses Battle (6 ≥ 5), drops to
                // 1 and lands in Camp. Math.Max keeps NextInt from being asked for a range of zero
                // when no kind carries weight.
                int roll = random.NextInt(Math.Max(1, total));
                StopKind drawn = kinds.Count == 0 ? StopKind.Camp : kinds[0];
                foreach (StopKind kind in kinds)
                {
                    if (roll < Rules.WeightOf(kind)) { drawn = kind; break; }
                    roll -= Rules.WeightOf(kind);
                }
                // An elite fight needs one left in the land to draw on, and lies farther than
                // NoElitesWithin from the start; otherwise an ordinary one is dealt.
                if (drawn == StopKind.Elite &&
                    (bag.Elites.IsEmpty || seat != null &&
                        seat.Cell.DistanceTo(slot.Cell) <= NoElitesWithin))
                    drawn = StopKind.Battle;
                string drawnRef = drawn switch
                {
                    StopKind.Battle => bag.Battles.Next(),
                    StopKind.Elite => bag.Elites.Next(),
                    StopKind.Tavern => bag.Taverns.Next(),
                    StopKind.Event => bag.Events.Next(),
                    _ => null
                };
                // A draw that found nothing in its bag becomes a camp, so no slot is ever dealt a
                // fight, tavern or event with no reference behind it.
                if ((drawn == StopKind.Battle || drawn == StopKind.Tavern ||
                     drawn == StopKind.Event) && drawnRef == null)
                    drawn = StopKind.Camp;
                road.Dealt[slot.Id] = new DealtStop(drawn, drawnRef);
            }
        }

        /// <summary>
        /// Runs the story's beats for this moment, in authored order, each firing once. A beat
        /// that starts a fight, makes an offer or asks for an answer ends the run there.
        /// </summary>
        private bool RunBeats(Road road, BeatTrigger trigger, string at)
        {
            StoryDef story = StoryOf(road);
            if (story == null) return true;
            foreach (StoryBeat beat in story.Beats)
            {
                if (beat.Trigger != trigger) continue;
                // A beat with no place fires anywhere, and so does any beat when the run has no
                // place given.
                if (at != null && beat.At != null && beat.At != at) continue;
                if (road.Story.Fired.Contains(beat.Id)) continue;
                if (!beat.When.All(c => c.Holds(road, World))) continue;

                // The beat is marked as fired before its effects are applied, so effects that lead
                // back into a run of beats cannot fire it a second time.
                road.Story.Fired.Add(beat.Id);
                road.Story.Say(beat.Lines);
                ApplyStory(road, beat.Effects, road.NextRandom());
                if (road.Status == RoadStatus.FIGHT || Offering(road)) return false;
                if (beat.Choices.Count > 0)
                {
                    road.Story.Pending = beat.Id;
                    // Context is stored with the pending question, so answering it goes on with
                    // Win beats after a fight and with Arrive beats otherwise.
                    road.Story.Context = trigger == BeatTrigger.Win ? BeatTrigger.Win : BeatTrigger.Arrive;
                    road.Status = RoadStatus.STORY;
                    return false;
                }
            }
            return true;
        }

        /// <summary>The answers a beat awaits, each with whether the road will take it now.</summary>
        public IEnumerable<(int index, StoryChoice choice, bool possible)> Answers(Road road, StoryBeat beat)
        {
            if (road == null) throw new ArgumentNullException(nameof(road));
            if (beat == null) yield break;
            // An answer that is shut shows only where it has a reason to give.
            for (int index = 0; index < beat.Choices.Count; index++)
            {
                bool open = Open(road, beat.Choices[index]);
                if (open || ShutReason(road, beat.Choices[index]) != null)
                    yield return new ValueTuple<int, StoryChoice, bool>(index, beat.Choices[index], open);
            }
        }

        /// <summary>Why an answer is shut; null where it can be taken.</summary>
        public string ShutReason(Road road, StoryChoice choice)
        {
            if (road == null) throw new ArgumentNullException(nameof(road));
            if (choice == null) throw new ArgumentNullException(nameof(choice));
            if (!choice.When.All(c => c.Holds(road, World))) return choice.Reason;
            // When the conditions hold, the only thing that can still shut an answer is a
            // GiveRelic effect with no minor relic to take.
            return Open(road, choice) ? null : NoRelicToGive;
        }

        /// <summary>Whether an answer can be taken now.</summary>
        private bool Open(Road road, StoryChoice choice)
            => choice.When.All(c => c.Holds(road, World))
               && (choice.Effects.All(e => e.Kind != RoadEffectKind.GiveRelic)
                   || Givable(road).Any());

        /// <summary>The minor relics a road carries that an answer may take from it.</summary>
        public IEnumerable<RelicDef> Givable(Road road)
        {
            if (road == null) throw new ArgumentNullException(nameof(road));
            return road.Relics.Select(Content.Relic).Where(r => r != null && !r.Major);
        }

        private void Answer(Road road, int index)
        {
            StoryBeat beat = StoryOf(road)?.Beat(road.Story.Pending);
            if (beat == null || index < 0 || index >= beat.Choices.Count)
                throw new CampaignException("That is not an answer to this.");
            StoryChoice choice = beat.Choices[index];
            if (!Open(road, choice))
                throw new CampaignException(ShutReason(road, choice) ?? "That can't be done now.");
            road.Story.Pending = null;
            road.Status = RoadStatus.MAP;
            if (choice.Later) road.Story.Later.Add(beat.Id);
            road.Story.Say(choice.Lines);
            ApplyStory(road, choice.Effects, road.NextRandom());
            // The road goes on to the place's services only when the answer has started no fight,
            // made no offer and left no tithe owed.
            if (road.Status != RoadStatus.FIGHT && !Offering(road) && !Tithing(road)) Continue(road);
        }

        /// <summary>Puts the road to giving a relic up, if it owes one.</summary>
        private static bool Tithing(Road road)
        {
            if (!road.Tithe) return false;
            road.Status = RoadStatus.TITHE;
            return true;
        }

        /// <summary>Gives up the minor relic the player chose for the tithe owed.</summary>
        private void GiveUp(Road road, string choice)
        {
            string id = choice.StartsWith(TitheChoice, StringComparison.Ordinal)
                ? choice.Substring(TitheChoice.Length) : null;
            RelicDef relic = Givable(road).FirstOrDefault(r => r.Id == id);
            if (relic == null) throw new CampaignException("Choose one of your minor relics to give.");
            road.Relics.Remove(relic.Id);
            road.Tithe = false;
            road.Story.Say(new[] {new StoryLine("", "neutral", relic.Name + " is given up.")});
            // Once the tithe is paid, the road goes back to the stop it was at rather than running
            // the place again.
            if (road.Stop != null && road.Stop.Node == road.At)
            {
                road.Status = RoadStatus.STOP;
                return;
            }
            Continue(road);
        }

        /// <summary>Puts the road to an offer, when the work just finished has one.</summary>
        private static bool Offering(Road road)
        {
            // An offer waits while a fight is pending and is put open only after the fight is won.
            if (road.Offer.Count == 0 || road.Status == RoadStatus.FIGHT) return false;
            road.Reward = null;
            road.Status = RoadStatus.PICK;
            return true;
        }

        private void ApplyStory(Road road, IEnumerable<RoadEffect> effects, JavaRandom random)
        {
            List<string> told = Apply(road, effects, random);
            if (told.Count > 0)
                road.Story.Say(told.Select(t => new StoryLine("", "neutral", t)));
        }

        /// <summary>
        /// Works a run of story effects onto the road and hands back what the player is told. A Fight
        /// starts a battle; an Offer is left to the caller to put open once the material is told.
        /// </summary>
        public List<string> Apply(Road road, IEnumerable<RoadEffect> effects, JavaRandom random)
        {
            if (road == null) throw new ArgumentNullException(nameof(road));
            if (effects == null) throw new ArgumentNullException(nameof(effects));
            if (random == null) throw new ArgumentNullException(nameof(random));
            var told = new List<string>();
            StoryState state = road.Story;
            foreach (RoadEffect effect in effects)
            {
                switch (effect.Kind)
                {
                    case RoadEffectKind.Gold:
                        int before = road.Gold;
                        // Gold never goes below zero, and the message gives the amount that really
                        // changed. With 3 gold and an effect of −5, the road ends at 0 and is told
                        // "-3 gold."
                        road.Gold = Math.Max(0, road.Gold + effect.Amount);
                        told.Add(road.Gold >= before ? "+" + (road.Gold - before) + " gold."
                            : "-" + (before - road.Gold) + " gold.");
                        break;
                    case RoadEffectKind.Mend:
                        told.Add("The idols are mended: " + road.Mend(effect.Amount) + " health.");
                        break;
                    case RoadEffectKind.Damage:
                        told.Add("The idols lose " + road.Damage(effect.Amount) + " health.");
                        break;
                    case RoadEffectKind.DamageIdol:
                        told.Add("An idol loses " + road.DamageIdol(effect.Amount) + " health.");
                        break;
                    case RoadEffectKind.Scroll:
                        // A Scroll effect always offers at least one copy, whatever amount it
                        // carries.
                        OfferScroll(road, cards.FindByNameNoThrow(effect.Name), Math.Max(1, effect.Amount), told);
                        break;
                    case RoadEffectKind.RandomScroll:
                        OfferScroll(road, RandomScroll(road, effect.Name, random), 1, told);
                        break;
                    case RoadEffectKind.Relic:
                        told.Add(GainRelic(road, effect.Name, random));
                        break;
                    case RoadEffectKind.GiveRelic:
                        // Owed, not taken here: the relic is chosen afterwards, among those the
                        // road carries. Nothing is owed if there is no relic for it to take.
                        bool any = Givable(road).Any();
                        if (any) road.Tithe = true;
                        else told.Add("There is no minor relic to give.");
                        break;
                    case RoadEffectKind.Chance:
                        // One draw decides the Chance effect, and the branch taken runs with the
                        // same generator, so its own draws follow on from this one.
                        told.AddRange(Apply(road, random.NextDouble() < effect.Chance ? effect.Win : effect.Lose, random));
                        break;
                    case RoadEffectKind.Flag:
                        if (!state.Flags.Contains(effect.Name)) state.Flags.Add(effect.Name);
                        break;
                    case RoadEffectKind.Unflag:
                        state.Flags.Remove(effect.Name);
                        break;
                    case RoadEffectKind.Ally:
                        // Ally and Enemy each take the name off the other list, so a name is never
                        // both.
                        state.Enemies.Remove(effect.Name);
                        if (!state.Allies.Contains(effect.Name)) state.Allies.Add(effect.Name);
                        break;
                    case RoadEffectKind.Enemy:
                        state.Allies.Remove(effect.Name);
                        if (!state.Enemies.Contains(effect.Name)) state.Enemies.Add(effect.Name);
                        break;
                    case RoadEffectKind.Owner:
                        state.Owners[effect.Name] = effect.Target;
                        break;
                    case RoadEffectKind.Reveal:
                        if (!state.Revealed.Contains(effect.Name)) state.Revealed.Add(effect.Name);
                        break;
                    case RoadEffectKind.Goal:
                        // A goal is told only the first time it is reached.
                        if (!state.Goals.Contains(effect.Name))
                        {
                            state.Goals.Add(effect.Name);
                            StoryGoal made = StoryOf(road)?.Goals.FirstOrDefault(g => g.Id == effect.Name);
                            if (made != null) told.Add("Done: " + made.Title + ".");
                        }
                        break;
                    case RoadEffectKind.Note:
                        state.Notes[effect.Name] = effect.Target;
                        break;
                    case RoadEffectKind.Battle:
                        state.Battles[effect.Name] = effect.Target;
                        break;
                    case RoadEffectKind.Fight:
                        // The fight is recorded as a storied battle at this place as well, so the
                        // place offers it again until it is won.
                        state.Battles[road.At] = effect.Name;
                        Brief(road, road.At, effect.Name, road.At == StoryOf(road)?.Seat ? StopKind.Final : StopKind.Story);
                        break;
                    case RoadEffectKind.Ending:
                        state.Ending = effect.Name;
                        break;
                }
            }
            return told;
        }

        /// <summary>Leaves the stop and meets the player at the map.</summary>
        public static void Leave(Road road)
        {
            Require(road, RoadStatus.STOP, "You are not at a stop.");
            // A tavern or event cannot be left until one of its options has been taken.
            if (MustAnswer(road.Stop)) throw new CampaignException(ChooseFirst);
            road.Status = RoadStatus.MAP;
        }

        /// <summary>Whether a stop waits for an answer before it can be left.</summary>
        public static bool MustAnswer(RoadStop stop)
            => stop != null && !stop.Done && (stop.Kind == StopKind.Tavern || stop.Kind == StopKind.Event);

        /// <summary>Takes the player's choice at a gift, a tithe, a story beat or a stop.</summary>
        public void Choose(Road road, string choice, int card)
        {
            if (road == null) throw new ArgumentNullException(nameof(road));
            // A null choice is treated as empty, so it never matches any prefix and is turned away
            // by each branch below.
            choice = choice ?? "";
            if (road.Status == RoadStatus.GIFT)
            {
                TakeGift(road, choice);
                return;
            }
            if (road.Status == RoadStatus.TITHE)
            {
                GiveUp(road, choice);
                return;
            }
            if (road.Status == RoadStatus.STORY)
            {
                if (!choice.StartsWith(AnswerChoice, StringComparison.Ordinal) ||
                    !int.TryParse(choice.Substring(AnswerChoice.Length), NumberStyles.None, CultureInfo.InvariantCulture, out int index))
                    throw new CampaignException("Answer first.");
                Answer(road, index);
                return;
            }
            Require(road, RoadStatus.STOP, "You are not at a stop.");
            RoadStop stop = road.Stop;
            if (stop.Done) throw new CampaignException("That is done; only the road is left.");
            // The deck is copied before the choice is worked, so the stop can show what the choice
            // added, removed or changed.
            List<int> deckBefore = road.Deck.ToList();
            switch (stop.Kind)
            {
                case StopKind.Town:
                    if (choice == RestChoice) Rest(road, stop, Rules.TownMend, false);
                    else if (choice == TransformChoice) stop.Tell(new[] {Transform(road, card, Rules.TransformPrice)});
                    else Buy(road, stop, choice);
                    break;
                case StopKind.Camp:
                    if (choice != RestChoice && choice != TransformChoice)
                        throw new CampaignException("A camp mends the idols or transforms a scroll.");
                    // Resting and transforming share one use per camp. Either one uses the camp up
                    // for the rest of the road.
                    if (CampDone(road, stop.Node)) throw new CampaignException(CampUsed);
                    if (choice == RestChoice)
                    {
                        Rest(road, stop, Rules.CampMend, true);
                    }
                    else
                    {
                        stop.Tell(new[] {Transform(road, card, 0)});
                        // The camp is marked as used only after the transform has gone through, so
                        // a transform that fails leaves the camp open.
                        road.Clear("transform@" + stop.Node);
                    }
                    break;
                case StopKind.Merchant:
                    if (choice == MendChoice)
                    {
                        if (!road.Damaged) throw new CampaignException("The idols are whole.");
                        Pay(road, Rules.MendPrice);
                        stop.Tell(new[] {"The idols are mended: " + road.Mend(Rules.MendAmount) + " health."});
                    }
                    else if (choice == TransformChoice) stop.Tell(new[] {Transform(road, card, Rules.TransformPrice)});
                    else Buy(road, stop, choice);
                    break;
                case StopKind.Tavern:
                    Tavern(road, stop, Content.Tavern(stop.Ref), choice, card);
                    break;
                case StopKind.Event:
                    Tavern(road, stop, Content.Event(stop.Ref), choice, card);
                    break;
                default:
                    throw new CampaignException("Nothing to choose here.");
            }
            stop.ShowChange(deckBefore, road.Deck);
        }

        /// <summary>Whether the camp at a node has been used, to rest or to transform.</summary>
        public static bool CampDone(Road road, string node)
            => road.Cleared.Contains("rest@" + node) || road.Cleared.Contains("transform@" + node);

        private static void Rest(Road road, RoadStop stop, int amount, bool once)
        {
            string key = "rest@" + stop.Node;
            // stop.Used stops a second rest on one visit. A road-wide key stops it for good at a
            // camp, where once is true.
            if (stop.Used.Contains(RestChoice) || once && road.Cleared.Contains(key))
                throw new CampaignException("You have rested here.");
            // Resting needs idols that have been damaged, so a rest can never go to waste.
            if (!road.Damaged) throw new CampaignException(IdolsWhole);

            stop.Used.Add(RestChoice);
            if (once) road.Clear(key);
            stop.Tell(new[] {"You rest. The idols are mended: " + road.Mend(amount) + " health."});
        }

        /// <summary>The card a scroll grows up into: a kin stronger in its faction, in another, or in any.</summary>
        public CardType KinOf(Road road, int card)
        {
            if (road == null) throw new ArgumentNullException(nameof(road));
            CardType scroll = cards.Find(card);
            ResourceType? color = scroll?.Color();
            PatronDef patron = PatronOf(road);
            if (color == null || patron == null) return null;

            // The seed comes from the road seed and the node of the current stop, and the card is
            // added below. The same road, stop and card therefore always give the same kin, so the
            // check in Tavern and the Transform that follows it agree.
            long seed = Mix(unchecked(road.Seed * 1000003L ^
                                      (road.Stop?.Node ?? "").Aggregate(17L, (h, c) => h * 31 + c)));
            var random = new JavaRandom(Mix(seed + card));
            var own = Kin.Of(card, color.Value);
            ResourceType other = OtherFaction(patron, color.Value, seed);
            var away = Kin.Of(card, other);
            // Kin from every faction are sorted by id so that the seeded pick stays stable.
            var anywhere = Factions.SelectMany(f => Kin.Of(card, f)).OrderBy(t => t.Id).ToList();

            var tier = new[] {own, away, anywhere}[Roll(Rules.TransformOdds, random)];
            // An empty tier falls back to the scroll's own faction and then to any faction. Null
            // is returned only when no kin exists at all.
            var bought = tier.Count > 0 ? tier : own.Count > 0 ? own : anywhere;
            return bought.Count == 0 ? null : bought[random.NextInt(bought.Count)];
        }

        // The four factions.
        private static readonly ResourceType[] Factions =
            {ResourceType.DECAY, ResourceType.ORDER, ResourceType.ENERGY, ResourceType.GROWTH};

        /// <summary>
        /// The faction a transformation may step into: one not the patron's, and the patron's
        /// in place of the scroll's own.
        /// </summary>
        private static ResourceType OtherFaction(PatronDef patron, ResourceType color, long seed)
        {
            var others = Factions.Where(f => f != patron.Faction).ToList();
            ResourceType pick = others[new JavaRandom(seed).NextInt(others.Count)];
            // The draw is made among the three factions that are not the patron's. Where it lands
            // on the scroll's own colour, the patron's faction is used instead, so this tier
            // always differs from the scroll's own tier.
            return pick == color ? patron.Faction : pick;
        }

        private static int Roll(IReadOnlyList<int> odds, JavaRandom random)
        {
            // This is a weighted pick. With odds [6, 3, 1] and chosen = 7, index 0 is passed (7 ≥
            // 6), 1 is left over and 1 < 3, so index 1 (away) is picked.
            int total = odds.Sum(), chosen = random.NextInt(total);
            for (int i = 0; i < odds.Count; i++)
            {
                if (chosen < odds[i]) return i;
                chosen -= odds[i];
            }
            return odds.Count - 1;
        }

        /// <summary>Turns one scroll in the deck into what it becomes on the road, and says so.</summary>
        public string Transform(Road road, int card, int price)
        {
            if (road == null) throw new ArgumentNullException(nameof(road));
            // Only the first copy of the card in the deck is changed.
            int at = road.Deck.IndexOf(card);
            if (at < 0) throw new CampaignException("That scroll is not in the deck.");
            CardType kin = KinOf(road, card);
            if (kin == null)
                throw new CampaignException((cards.Find(card)?.Name ?? "That scroll")
                    + " is as strong as its kind gets.");
            // Gold is paid only after a kin has been found, so a scroll that cannot grow costs
            // nothing.
            Pay(road, price);
            road.Deck[at] = kin.Id;
            return (cards.Find(card)?.Name ?? "The scroll") + " becomes " + kin.Name + ".";
        }

        private void Buy(Road road, RoadStop stop, string choice)
        {
            if (!choice.StartsWith(ItemChoice, StringComparison.Ordinal) ||
                !int.TryParse(choice.Substring(ItemChoice.Length), NumberStyles.None, CultureInfo.InvariantCulture, out int index) ||
                index < 0 || index >= stop.Items.Count)
                throw new CampaignException("The merchant doesn't sell that.");
            MerchantItem item = stop.Items[index];
            if (item.Sold) throw new CampaignException("That is sold.");
            // Price is checked before anything changes. Pay checks it again before gold is taken.
            if (road.Gold < item.Price) throw new CampaignException("Not enough gold.");

            if (item.IsRelic)
            {
                Pay(road, item.Price);
                stop.Tell(new[] {GainRelic(road, item.Ref, road.NextRandom())});
            }
            else
            {
                CardType card = cards.Find(int.Parse(item.Ref, CultureInfo.InvariantCulture)) ??
                                throw new CampaignException("The merchant no longer has that scroll.");
                // A bought scroll comes with the item's number of copies, and a legend is stocked
                // with one.
                for (int copy = 0; copy < item.Copies; copy++) road.Deck.Add(card.Id);
                Pay(road, item.Price);
                stop.Tell(new[] {Copies(card, item.Copies) + " join the deck."});
            }
            item.Sold = true;
        }

        private void Tavern(Road road, RoadStop stop, TavernDef tavern, string choice, int card)
        {
            if (tavern == null || !choice.StartsWith(OptionChoice, StringComparison.Ordinal) ||
                !int.TryParse(choice.Substring(OptionChoice.Length), NumberStyles.None, CultureInfo.InvariantCulture, out int index) ||
                index < 0 || index >= tavern.Options.Count)
                throw new CampaignException("That isn't on offer here.");
            TavernOption option = tavern.Options[index];
            // A card-taking option is checked up front, before any gold is paid, so the Transform
            // below cannot fail halfway through.
            if (option.NeedsCard && (!road.Deck.Contains(card) || KinOf(road, card) == null))
                throw new CampaignException("Choose a scroll of the deck that can grow stronger.");

            Pay(road, option.Cost);
            var told = new List<string>();
            if (!string.IsNullOrWhiteSpace(option.Text)) told.Add(option.Text);
            if (option.NeedsCard) told.Add(Transform(road, card, 0));
            told.AddRange(Apply(road, option.Effects, road.NextRandom()));
            stop.Tell(told);
            // The option is marked done before any fight starts, so the stop cannot be answered
            // twice.
            stop.Done = true;
            if (option.Fight != null)
            {
                // What an answer tells before the fight is announced, as at any beat.
                road.Story.Say(told.Select(t => new StoryLine("", "neutral", t)));
                Brief(road, stop.Node, option.Fight.Id, StopKind.Event);
                return;
            }
            // The stop is cleared only when the option starts no fight. A won fight clears the
            // node in Won.
            road.Clear(stop.Node);
            Offering(road);
        }

        private static void OfferScroll(Road road, CardType t, int copies, List<string> told)
        {
            if (t == null) { told.Add("Nothing comes of it."); return; }
            road.Offer.Add(t.Id);
            road.OfferCopies.Add(copies);
        }

        private static string Copies(CardType t, int copies) =>
            copies == 1 ? t.Name : copies + " " + t.Name;

        /// <summary>A random scroll an event can offer: the patron's, or one the land sells.</summary>
        private CardType RandomScroll(Road road, string source, JavaRandom random)
        {
            PatronDef patron = PatronOf(road);
            var pool = (source == "land"
                ? (Content.PoolOf(road.At)?.MerchantScrolls ?? Array.Empty<string>())
                    .Select(cards.FindByNameNoThrow)
                : offers.PatronPool(patron))
                .Where(t => t != null).Distinct().OrderBy(t => t.Id).ToList();
            // An empty land pool falls back to the patron's pool.
            if (pool.Count == 0) pool = offers.PatronPool(patron).ToList();
            return OfferBuilder.Draw(pool, 1, random).FirstOrDefault();
        }

        /// <summary>Binds a relic to the deck, or draws a minor one when a beat leaves the pick open.</summary>
        public string GainRelic(Road road, string id, JavaRandom random)
        {
            if (road == null) throw new ArgumentNullException(nameof(road));
            if (random == null) throw new ArgumentNullException(nameof(random));
            RelicDef relic = id == AnyMinorRelic
                ? Draw(Content.Relics.Where(r => !r.Major && !road.Relics.Contains(r.Id)).ToList(), random)
                : Content.Relic(id);
            // A relic the road already carries, or an id with no relic behind it, gives nothing,
            // so a road never holds the same relic twice.
            if (relic == null || road.Relics.Contains(relic.Id))
                return "The relic crumbles: there is nothing new here.";
            road.Relics.Add(relic.Id);
            return relic.Name + ": " + relic.Text;
        }

        private static T Draw<T>(IList<T> from, JavaRandom random) where T : class =>
            from.Count == 0 ? null : from[random.NextInt(from.Count)];

        private static void Pay(Road road, int price)
        {
            if (road.Gold < price) throw new CampaignException("Not enough gold.");
            road.Gold -= price;
        }

        private List<MerchantItem> Stock(Road road, JavaRandom random, bool magic)
        {
            PatronDef patron = PatronOf(road);
            // The land's own scrolls first: a trader there has what that country is known for.
            LandDef pool = Content.PoolOf(road.At);
            IReadOnlyList<string> landScrolls = pool?.MerchantScrolls
                                    ?? Array.Empty<string>();

            var landOnes = landScrolls.Select(cards.FindByNameNoThrow)
                .Where(t => t != null && (!magic || IsMagic(t))).Distinct().OrderBy(t => t.Id).ToList();
            // Land scrolls fill the stock first. Only the shortfall is drawn from the patron's
            // pool, leaving out scrolls already chosen.
            var chosen = OfferBuilder.Draw(landOnes, Rules.MerchantScrolls, random);
            if (chosen.Count < Rules.MerchantScrolls)
                chosen.AddRange(OfferBuilder.Draw(offers.PatronPool(patron)
                    .Where(t => !chosen.Contains(t) && (!magic || IsMagic(t))).ToList(),
                    Rules.MerchantScrolls - chosen.Count, random));
            var items = chosen.Select(t => new MerchantItem(false, t.Id.ToString(CultureInfo.InvariantCulture),
                Rules.PriceOf(t.Rarity), false, OfferBuilder.IsLegend(t) ? 1 : Rules.CopiesOf(t.Rarity))).ToList();
            // A weaver, the magic stock, sells scrolls and no relics.
            if (magic) return items;
            IReadOnlyList<string> landRelics = pool?.MerchantRelics
                                  ?? Array.Empty<string>();
            var relics = landRelics.Select(Content.Relic)
                .Where(r => r != null && !r.Major && !road.Relics.Contains(r.Id)).ToList();
            for (int i = 0; i < Rules.MerchantRelics && relics.Count > 0; i++)
            {
                var relic = relics[random.NextInt(relics.Count)];
                relics.Remove(relic);
                // A relic with no price of its own sells at Rules.RelicPrice.
                items.Add(new MerchantItem(true, relic.Id, relic.Price > 0 ? relic.Price : Rules.RelicPrice, false, 1));
            }
            return items;
        }

        /// <summary>A scroll a weaver trades in: a spell or an enchantment.</summary>
        public static bool IsMagic(CardType card)
            => card != null && (card.Kind == CardKind.SPELL || card.Kind == CardKind.ENCHANTMENT);

        /// <summary>The battle waiting at a road, where one waits.</summary>
        public EncounterDef BattleEncounter(Road road)
            => Content.Encounter((road ?? throw new ArgumentNullException(nameof(road))).Battle?.Encounter);

        /// <summary>
        /// Starts the battle the road is waiting for, numbered so that its result can be matched
        /// to it.
        /// </summary>
        public static RoadBattle Fight(Road road)
        {
            Require(road, RoadStatus.FIGHT, "There is no battle to fight now.");
            // The number goes up before the battle is rebuilt, so each start of a fight gets a
            // fresh number, and a result from an earlier start no longer matches.
            road.BattleCount++;
            RoadBattle battle = road.Battle;
            road.Battle = new RoadBattle(battle.Node, battle.Encounter, battle.Kind, road.BattleCount);
            return road.Battle;
        }

        /// <summary>
        /// Applies a result the server has already taken, named for the battle it was fought in.
        /// A result from an older or a later battle is not taken, and nothing here can take one
        /// twice.
        /// </summary>
        public bool BattleEnded(Road road, int battle, CampaignBattleResult result, long now)
        {
            if (road == null) throw new ArgumentNullException(nameof(road));
            if (result == null) throw new ArgumentNullException(nameof(result));
            if (road.Status != RoadStatus.FIGHT || road.Battle == null ||
                road.Battle.Number != battle || road.Battle.Number == 0) return false;
            if (result.Outcome == CampaignBattleOutcome.Won) Won(road, result, now);
            else Lost(road, now);
            return true;
        }

        private void Lost(Road road, long now) => End(road, RoadStatus.LOST, now);

        private void Won(Road road, CampaignBattleResult result, long now)
        {
            RoadBattle battle = road.Battle;
            EncounterDef fought = Content.Encounter(battle.Encounter);
            for (int i = 0; i < road.Idols.Length; i++)
                road.Idols[i] = Math.Min(10, Math.Max(1, result.Idols[i]));
            road.Wins++;
            // A beaten roamer leaves the map. Any other fight clears its node.
            if (battle.Kind == StopKind.Roamer) road.Roamer = null;
            else road.Clear(battle.Node);
            // A storied battle is fought once.
            if (road.Story.Battles.TryGetValue(battle.Node, out string placed) && placed == battle.Encounter)
                road.Story.Battles.Remove(battle.Node);

            if (battle.Kind == StopKind.Final)
            {
                // The final battle ends the road.
                End(road, RoadStatus.WON, now);
                return;
            }

            var random = road.NextRandom();
            int gold = fought?.Gold ?? Rules.GoldFor(battle.Kind);
            road.Gold += gold;
            // A relic the encounter carries is the road's now, and the reward names it.
            string relicId = fought?.Relic;
            string relic = null;
            if (relicId != null)
            {
                int before = road.Relics.Count;
                GainRelic(road, relicId, random);
                // The reward names the relic only when GainRelic really added one.
                if (road.Relics.Count > before) relic = road.Relics[road.Relics.Count - 1];
            }
            road.Reward = new RoadReward(fought?.Name, gold, relic, fought?.LastWord, fought?.Parting);
            // Mended measures only the health that AfterWin relics restore after the win.
            int idolsBefore = road.Idols.Sum();
            foreach (RelicDef carried in road.Relics.Select(Content.Relic)
                .Where(r => r != null && r.AfterWin.Count > 0))
                Apply(road, carried.AfterWin, random);
            road.Reward.Mended = road.Idols.Sum() - idolsBefore;
            // Offers left over from before are cleared first, so the legend that comes over, if
            // any, is always first in the offer.
            road.Offer.Clear();
            road.OfferCopies.Clear();
            CardType comesOver = battle.Kind == StopKind.Legend ? ComesOver(road, battle, fought) : null;
            if (comesOver != null)
            {
                road.Offer.Add(comesOver.Id);
                road.OfferCopies.Add(Rules.LegendJoinCopies);
            }
            if (fought != null)
            {
                bool strong = battle.Kind == StopKind.Elite || battle.Kind == StopKind.Legend
                              || battle.Kind == StopKind.Roamer;
                foreach (int card in offers.Offer(road, PatronOf(road), fought, strong, random, battle.Kind == StopKind.Legend ? 1 : 0, Content.PoolOf(battle.Node)))
                {
                    // The legend that comes over is not offered a second time with the ordinary
                    // copy count.
                    if (comesOver != null && card == comesOver.Id) continue;
                    CardType offered = cards.Find(card);
                    road.Offer.Add(card);
                    road.OfferCopies.Add(offered == null || OfferBuilder.IsLegend(offered)
                        ? 1 : Rules.RollPickCopies(random));
                }
            }
            // An event's continuation may add to the purse and the pick once the work is won.
            if (battle.Kind == StopKind.Event)
            {
                var told = Apply(road, Content.EventFight(battle.Encounter)?.Win ?? Array.Empty<RoadEffect>(), random);
                if (told.Count > 0) road.Story.Say(told.Select(t => new StoryLine("", "neutral", t)));
            }
            // A roamer fight goes on as an arrival; every other fight goes on with Win beats.
            road.Story.Context = battle.Kind == StopKind.Roamer ? BeatTrigger.Arrive : BeatTrigger.Win;
            road.Status = RoadStatus.PICK;
        }

        /// <summary>
        /// The legend a won legend battle can bring over into the deck: the card its setup names,
        /// where the story has a win beat at that place, and the deck holds neither it already
        /// nor is it the patron's own card.
        /// </summary>
        private CardType ComesOver(Road road, RoadBattle battle, EncounterDef encounter)
        {
            string named = encounter?.Setup.Where(c => (c.Name == "boss" || c.Name == "legend"
                    || c.Name == "champion" || c.Name == "nemesis") && c.Args.Count > 1)
                .Select(c => c.Args[1] as string).FirstOrDefault(n => n != null);
            CardType card = named == null ? null : cards.FindByNameNoThrow(named);
            PatronDef patron = PatronOf(road);
            StoryDef story = StoryOf(road);
            bool wonHere = story != null
                && story.Beats.Any(b => b.Trigger == BeatTrigger.Win && b.At == battle.Node);
            // A legend comes over only where the story has a Win beat at that node, the deck does
            // not already hold it, and it is not the patron's own card.
            if (card == null || !OfferBuilder.IsLegend(card) || !wonHere || Rules.LegendJoinCopies < 1
                || road.Deck.Contains(card.Id) || card.Name == patron.Card) return null;
            return card;
        }

        /// <summary>Binds the offered scroll to the deck and goes back to the road ahead.</summary>
        public void Pick(Road road, int card)
        {
            Require(road, RoadStatus.PICK, "There is no contract to bind now.");
            // A card of 0 means binding nothing.
            if (card != 0)
            {
                int offeredAt = road.Offer.IndexOf(card);
                if (offeredAt < 0) throw new CampaignException("That scroll was not offered.");
                CardType chosen = cards.Find(card)
                                  ?? throw new CampaignException("That scroll is no longer to be had; bind another, or none.");
                // Where the copy list is shorter than the offer list, one copy is bound.
                for (int copy = 0; copy < (offeredAt < road.OfferCopies.Count ? road.OfferCopies[offeredAt] : 1); copy++)
                    road.Deck.Add(chosen.Id);
            }
            road.Offer.Clear();
            road.OfferCopies.Clear();
            // A place's fight is over once the road has taken its offer.
            RoadBattle fought = road.Battle;
            road.Battle = null;
            // After a battle the road goes on with beats and the place's services. After an offer
            // made at a stop, it goes back to that stop.
            if (fought != null)
            {
                if (fought.Kind != StopKind.Roamer) road.Story.Context = BeatTrigger.Win;
            }
            else if (road.Stop != null && road.Stop.Node == road.At)
            {
                // Back to where it was being left, with what was looked at there still over.
                road.Status = RoadStatus.STOP;
                return;
            }
            Continue(road);
        }

        /// <summary>The gold a road earns as it ends.</summary>
        public int EndGoldOf(Road road)
        {
            if (road == null) throw new ArgumentNullException(nameof(road));
            // For example, with 10 per win and 3 wins, 20 per goal and 2 goals, and a 50 bonus for
            // a won road, the total is 30 + 40 + 50 = 120. A multiplier of 1.5 makes that 180.
            int ended = Rules.EndGoldPerWin * road.Wins
                        + Rules.EndGoldPerGoal * road.Story.Goals.Count
                        + (road.Status == RoadStatus.WON ? Rules.EndGoldFulfilled : 0);
            // Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
            return (int)Math.Round(ended * (double)goldMultiplier());
        }
        private readonly Func<float> goldMultiplier;

        private void End(Road road, RoadStatus status, long now)
        {
            // The status is set before the end gold is worked out, so the bonus for a won road is
            // counted.
            road.Status = status;
            road.EndedAt = now;
            road.Battle = null;
            road.Stop = null;
            road.Offer.Clear();
            road.OfferCopies.Clear();
            // Every state a choice could wait on is cleared, so an ended road has nothing left
            // pending.
            road.Tithe = false;
            road.Story.Pending = null;
            if (status == RoadStatus.WON && road.Story.Ending == null)
                road.Story.Ending = StoryOf(road)?.Endings.FirstOrDefault()?.Id;
            road.EndGold = EndGoldOf(road);
        }

        private static void Brief(Road road, string node, string encounter, StopKind kind)
        {
            // A briefed battle carries number 0 until Fight numbers it.
            road.Battle = new RoadBattle(node, encounter, kind, 0);
            road.Stop = null;
            road.Status = RoadStatus.FIGHT;
        }

        private static void Require(Road road, RoadStatus status, string otherwise)
        {
            if (road == null) throw new ArgumentNullException(nameof(road));
            if (road.Status != status) throw new CampaignException(otherwise);
        }

        /// <summary>
        /// One pool's dealt places, each drawn out before any comes back, so the same one is
        /// dealt again only once all of its kind have been.
        /// </summary>
        private sealed class Bags
        {
            public Bags(LandDef pool, string patron, JavaRandom random)
            {
                Battles = new Bag<string>(pool.Encounters.Where(e => e.DealtTo(patron))
                    .Select(e => e.Id), random);
                Elites = new Bag<string>(pool.Elites.Where(e => e.DealtTo(patron))
                    .Select(e => e.Id), random);
                Taverns = new Bag<string>(pool.Taverns.Select(t => t.Id), random);
                Events = new Bag<string>(pool.Events.Select(t => t.Id), random);
            }
            public Bag<string> Battles { get; }
            public Bag<string> Elites { get; }
            public Bag<string> Taverns { get; }
            public Bag<string> Events { get; }
        }

        /// <summary>
        /// Items drawn without replacement, filled again once all have been drawn.
        /// </summary>
        private sealed class Bag<T> where T : class
        {
            private readonly List<T> items;
            private readonly JavaRandom random;
            private readonly List<T> left = new List<T>();

            public Bag(IEnumerable<T> items, JavaRandom random)
            {
                this.items = items.ToList();
                this.random = random;
            }
            public bool IsEmpty => items.Count == 0;

            /// <summary>The next without replacement; null once there are none at all.</summary>
            public T Next()
            {
                // A bag built with no items always gives null, and callers treat that as nothing
                // to deal.
                if (items.Count == 0) return null;
                // The bag fills again only once it is empty, so every item comes out once before
                // any comes out twice.
                if (left.Count == 0) left.AddRange(items);
                int at = random.NextInt(left.Count);
                T item = left[at];
                left.RemoveAt(at);
                return item;
            }
        }
    }
}
