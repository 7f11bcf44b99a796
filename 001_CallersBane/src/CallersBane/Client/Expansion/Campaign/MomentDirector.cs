using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Client.Expansion.Campaign
{
    /// <summary>
    /// Orders the road's history for the stage, once per state observed.
    /// Everything it needs is already ON the state: the battle that ended,
    /// the road before it, and the reward still waiting to be picked.
    /// </summary>
    public sealed class MomentDirector
    {
        /// <summary>
        /// A rarity of 2 or more makes a card big; the fallback's -1 keeps every card small.
        /// </summary>
        private readonly Func<int, int> rarity;
        private CampaignRoad previous;
        private int legendScroll;
        private readonly Queue<RoadMoment> queue = new Queue<RoadMoment>();

        public RoadMoment Spoils { get; private set; }
        public HudPulse Hud { get; } = new HudPulse();

        public RoadMoment Current => queue.Count > 0 ? queue.Peek() : null;

        /// <summary>How many more moments wait their turn.</summary>
        public int Waiting => queue.Count;

        /// <summary>
        /// <paramref name="rarity"/> gives a card's rarity; without it every
        /// card reads as small.
        /// </summary>
        public MomentDirector(Func<int, int> rarity)
        {
            this.rarity = rarity ?? (_ => -1);
        }

        /// <summary>
        /// Takes the road as of one poll. Compares against the state it was
        /// handed last time: the first state and a new road are silence, and
        /// only a different road id clears the queue.
        /// </summary>
        public void Observe(CampaignState state)
        {
            var now = state?.road;
            // The stored road is swapped before any early return, so a null state still becomes
            // the baseline and the next road after it is silence.
            var before = previous;
            previous = now;
            if (now == null) return;
            if (before == null || before.id != now.id)
            {
                // A new road drops everything pending, including the spoils and the remembered
                // legend scroll.
                queue.Clear();
                Hud.Clear();
                legendScroll = 0;
                Spoils = null;
                return;
            }

            // The spoils last only while the reward waits to be picked.
            if (now.state != "PICK") Spoils = null;

            RoadMoment victory = null;
            // Only the step into PICK counts, so staying in PICK across polls never repeats the
            // victory.
            if (now.state == "PICK" && now.reward != null && before.state != "PICK")
            {
                var kind = before.battle?.kind;
                var legend = kind == "LEGEND";
                victory = new RoadMoment("victory",
                    legend ? MomentWeight.Epic : MomentWeight.Big,
                    legend || kind == "ELITE" || kind == "ROAMER" ? "victory-legend" : "victory");
                victory.Title = now.reward.title ?? before.battle?.opponent;
                // Spending during the battle step never shows as negative gold; it floors at 0.
                victory.GoldGained = Math.Max(0, now.gold - before.gold);
                victory.Mends = Mends(before.idols, now.idols);
                victory.FoundRelic = now.reward.relic;
                victory.InWindow = true;
                // Road-of-Legends: which scroll the victory offered.
                legendScroll = kind == "LEGEND" && now.offer != null && now.offer.Length > 0 ? now.offer[0] : 0;
                Spoils = victory;
                Add(victory);
            }

            var shown = new HashSet<string>((before.relics ?? new CampaignRelic[0]).Select(r => r.id));
            // The victory already shows its relic, so the relic loop skips it rather than queueing
            // it twice.
            if (victory?.FoundRelic != null) shown.Add(victory.FoundRelic.id);
            foreach (var kept in now.relics ?? new CampaignRelic[0])
            {
                if (kept == null || shown.Contains(kept.id)) continue;
                Add(new RoadMoment("relic", kept.major ? MomentWeight.Big : MomentWeight.Small,
                    kept.major ? "relic-major" : "relic-found") { FoundRelic = kept });
            }

            // Deck changes come after relics and before goals, and the queue plays them in that
            // order.
            DeckChanges(before, now);

            // Duplicate goal ids keep the first entry's done flag. A goal absent before, or
            // already done, gives no moment.
            var done = (before.goals ?? new CampaignGoal[0]).Where(g => g != null && g.id != null)
                .GroupBy(g => g.id).ToDictionary(g => g.Key, g => g.First().done);
            foreach (var goal in now.goals ?? new CampaignGoal[0])
            {
                if (goal == null || !goal.done) continue;
                if (!done.TryGetValue(goal.id ?? "", out var was) || was) continue;
                Add(new RoadMoment("goal", MomentWeight.Big, "goal-done") { Done = goal, Title = goal.title });
            }

            // Without a victory, gold and mends still leave a small note.
            if (victory == null)
            {
                // Unlike the victory, this difference can be negative, so a loss of gold also
                // leaves a note.
                var gold = now.gold - before.gold;
                if (gold != 0) Add(new RoadMoment("gold", MomentWeight.Small, null) { GoldGained = gold });
                var mends = Mends(before.idols, now.idols);
                if (mends != null) Add(new RoadMoment("mended", MomentWeight.Small, null) { Mends = mends });
            }

            // Endings come last, so they play after every reward the same poll brought.
            if (before.state != now.state)
            {
                if (now.state == "WON")
                {
                    // The sound id carries the patron, so "fulfilled-" plus a patron names the
                    // sound.
                    Add(new RoadMoment("fulfilled", MomentWeight.Epic, "fulfilled-" + now.patron)
                    {
                        End = now.end, Title = now.end?.title, GoldGained = now.end?.gold ?? 0,
                    });
                }
                else if (now.state == "LOST")
                {
                    Add(new RoadMoment("lost", MomentWeight.Big, "road-lost")
                    {
                        End = now.end, Title = now.end?.title, GoldGained = now.end?.gold ?? 0,
                    });
                }
                else if (now.state == "ABANDONED")
                {
                    Add(new RoadMoment("broken", MomentWeight.Big, "road-broken")
                    {
                        End = now.end, Title = now.end?.title, GoldGained = now.end?.gold ?? 0,
                    });
                }
            }
        }

        /// <summary>The cards the road gained, and the cards it lost.</summary>
        private void DeckChanges(CampaignRoad before, CampaignRoad now)
        {
            var was = Counts(before.deck);
            var @is = Counts(now.deck);
            // Per-card surplus, e.g. 3 copies before and 1 now gives a removal of 2.
            var removed = was.Where(c => c.Value > (@is.TryGetValue(c.Key, out var n) ? n : 0))
                .Select(c => new KeyValuePair<int, int>(c.Key, c.Value - (@is.TryGetValue(c.Key, out var m) ? m : 0)))
                .ToList();
            var added = @is.Where(c => c.Value > (was.TryGetValue(c.Key, out var n) ? n : 0))
                .Select(c => new KeyValuePair<int, int>(c.Key, c.Value - (was.TryGetValue(c.Key, out var m) ? m : 0)))
                .ToList();

            var kin = (before.kin ?? new CampaignKin[0]).Concat(now.kin ?? new CampaignKin[0]).Where(k => k != null).ToList();

            // One for one is a promotion, even if the kin table cannot name it.
            foreach (var lost in removed)
            {
                // A kin pair may come from either road's table; the first added card it names
                // takes the promotion.
                var to = added.FindIndex(c =>
                    kin.Any(k => k.from == lost.Key && k.to == c.Key));
                // Fallback for an unnamed swap: exactly one copy lost and one gained, e.g. card 5
                // out and card 9 in.
                if (to < 0 && removed.Count == 1 && added.Count == 1 && lost.Value == 1 && added[0].Value == 1)
                {
                    to = 0;
                }
                // A removal with no match leaves no moment; lost cards are shown only as
                // transformations.
                if (to < 0) continue;
                var card = added[to].Key;
                Add(new RoadMoment("transformed", WeightOf(card), "transform")
                {
                    Card = card, Copies = 1, From = lost.Key,
                });
                // Each promotion uses up one added copy, so a card at 0 is no longer bound below.
                // FindIndex can still pick such an entry for a later removal.
                added[to] = new KeyValuePair<int, int>(card, added[to].Value - 1);
            }

            // Whatever else was gained is bound; it is in the window once the pick is settled.
            var settled = before.state == "PICK" && now.state != "PICK";
            foreach (var card in added.Where(c => c.Value > 0))
            {
                Add(new RoadMoment("bound", WeightOf(card.Key), "scroll-bound")
                {
                    Card = card.Key, Copies = card.Value, InWindow = settled,
                });
            }
        }

        /// <summary>
        /// The Road-of-Legends scroll is epic; rare cards are big, the rest small.
        /// </summary>
        private MomentWeight WeightOf(int card) =>
            card != 0 && card == legendScroll ? MomentWeight.Epic
                : rarity(card) >= 2 ? MomentWeight.Big : MomentWeight.Small;

        private void Add(RoadMoment moment)
        {
            queue.Enqueue(moment);
            // The HUD holds each queued moment until Dismiss lands it.
            Hud.Hold(moment);
        }

        /// <summary>Takes the current moment off the queue and lands it in the HUD.</summary>
        public void Dismiss(float now)
        {
            if (queue.Count > 0) Hud.Land(queue.Dequeue(), now);
        }

        /// <summary>All the way down, to an empty queue.</summary>
        public void SkipAll(float now)
        {
            while (queue.Count > 0) Dismiss(now);
        }

        private static Dictionary<int, int> Counts(int[] deck)
        {
            var c = new Dictionary<int, int>();
            // A null deck counts as empty, so every card of the other road shows as gained or
            // lost.
            foreach (var card in deck ?? new int[0]) c[card] = (c.TryGetValue(card, out var n) ? n : 0) + 1;
            return c;
        }

        /// <summary>Per-idol gain, full length; null when the road mended nothing.</summary>
        private static int[] Mends(int[] before, int[] now)
        {
            if (before == null || now == null) return null;
            var gained = new int[now.Length];
            var any = false;
            // Only the shared length is compared; idols beyond the shorter array stay 0 in the
            // result.
            for (var i = 0; i < now.Length && i < before.Length; i++)
            {
                gained[i] = Math.Max(0, now[i] - before[i]);
                any |= gained[i] > 0;
            }
            return any ? gained : null;
        }
    }
}
