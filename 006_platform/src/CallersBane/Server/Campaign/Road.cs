namespace CallersBane.Server.Campaign
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CallersBane.Gameplay;

    /// One patron's road: the durable run - its deck, idols, relics, gift,
    /// tithe, gold, and the world it has walked.
    /// Every deal comes off JavaRandom(Seed*1000003 + Draws), with Draws counted up before each deal.
    public sealed class Road
    {
        public const int IdolMax = 10;

        public Road(int profileId, string patron, long seed)
        {
            this.ProfileId = profileId;
            this.Patron = patron ?? throw new ArgumentNullException(nameof(patron));
            this.Seed = seed;
            this.Visited = new List<string>();
            this.Cleared = new List<string>();
            this.Dealt = new Dictionary<string, DealtStop>(StringComparer.Ordinal);
            this.Deck = new List<int>();
            this.StartDeck = new List<int>();
            this.Kept = new List<int>();
            // Every run starts with five idols, each at full health IdolMax.
            this.Idols = Enumerable.Repeat(IdolMax, 5).ToArray();
            this.Relics = new List<string>();
            this.Gift = new List<string>();
            this.Offer = new List<int>();
            this.OfferCopies = new List<int>();
            this.Story = new StoryState();
        }

        public long Id { get; set; }

        /// The player the road belongs to.
        public int ProfileId { get; }

        public string Patron { get; }

        public long Seed { get; }

        /// The run's draws made so far.
        public int Draws { get; set; }

        public RoadStatus Status { get; set; }

        /// The node the traveller stands at; null before their first step.
        public string At { get; set; }

        /// The node the Hour is gathered at, if any.
        public string Roamer { get; set; }

        /// The nodes travelled, in order, each once.
        public List<string> Visited { get; }

        /// The nodes whose trial was won.
        public List<string> Cleared { get; }

        /// Each node's dealt stop.
        public Dictionary<string, DealtStop> Dealt { get; }

        /// The singer's deck.
        public IList<int> Deck { get; }

        /// The intact starting dozen.
        public IList<int> StartDeck { get; }

        /// Songs held out of the run.
        public IList<int> Kept { get; }

        /// Every idol's health; health 0 is gone for good.
        public int[] Idols { get; }

        public IList<string> Relics { get; }

        /// Relic refs laid at the start, in order.
        public IList<string> Gift { get; }

        public bool Tithe { get; set; }

        public int Gold { get; set; }

        public int BattleCount { get; set; }

        /// The unclosed battle (null once it is closed).
        public RoadBattle Battle { get; set; }

        /// The unclosed stop (null once it is closed).
        public RoadStop Stop { get; set; }

        /// The settled Reliquary's draws and their copy counts (aligned).
        public IList<int> Offer { get; }

        public IList<int> OfferCopies { get; }

        public RoadReward Reward { get; set; }

        public int Wins { get; set; }

        /// The world's script halves.
        public StoryState Story { get; }

        public int EndGold { get; set; }

        public bool GoldPaid { get; set; }

        public long StartedAt { get; set; }

        public long? EndedAt { get; set; }

        public bool IsOver => this.Status == RoadStatus.WON || this.Status == RoadStatus.LOST
            || this.Status == RoadStatus.ABANDONED;

        /// <summary>
        /// Draws is counted up before the generator is built, so the first deal uses Seed*1000003 +
        /// 1 and a road restored with the same Seed and Draws repeats the same next deal. Seed 2
        /// with Draws 4 gives JavaRandom(2000010). Each call spends one draw whether or not the
        /// caller uses it.
        /// </summary>
        public JavaRandom NextRandom()
        {
            this.Draws++;
            return new JavaRandom((this.Seed * 1000003L) + this.Draws);
        }

        public void Visit(string node)
        {
            // Null is ignored and a node already walked is not added again, so Visited keeps
            // first-visit order with no duplicates.
            if (node != null && !this.Visited.Contains(node))
            {
                this.Visited.Add(node);
            }
        }

        public void Clear(string node)
        {
            // Like Visit: null and repeats are ignored, so a node is cleared at most once.
            if (node != null && !this.Cleared.Contains(node))
            {
                this.Cleared.Add(node);
            }
        }

        /// Mends the least-healed idol not at IdolMax; the count restored.
        public int Mend(int amount)
        {
            // Heals one point at a time, each time on the lowest idol below IdolMax, so healing
            // spreads evenly. Idols at 3, 10, 5 mended by 4 become 5, 10, 5 after the first three
            // points. Stops early when every idol is full; a zero or negative amount restores
            // nothing.
            var done = 0;
            for (var n = 0; n < amount; n++)
            {
                // Idols at 0 also count as below max and, being lowest, are picked first.
                var eldest = this.LowestBelowMax();
                if (eldest < 0)
                {
                    break;
                }

                this.Idols[eldest]++;
                done++;
            }

            return done;
        }

        /// Wounds the healthiest idol; the count hurt.
        public int Damage(int amount)
        {
            // Takes one point at a time from the healthiest idol above 1, so wounds level the
            // idols down and never drop one below 1. Idols at 10, 7, 7 hurt by 4 become 7, 6, 7
            // (ties go to the lower index). Returns fewer than amount once every idol is at 1 or
            // less.
            var done = 0;
            for (var n = 0; n < amount; n++)
            {
                var healthiest = this.HealthiestAboveOne();
                if (healthiest < 0)
                {
                    break;
                }

                this.Idols[healthiest]--;
                done++;
            }

            return done;
        }

        /// One healthiest idol wounded down to ONE (never to death); the points actually taken -
        /// min(amount, health - 1), zero when nothing stands above 1.
        public int DamageIdol(int amount)
        {
            var healthiest = this.HealthiestAboveOne();
            if (healthiest < 0)
            {
                return 0;
            }

            // Unlike Damage, the whole amount lands on one idol but is capped so it keeps 1
            // health. Health 8 hit for 10 loses 7 and keeps 1. A negative amount would raise the
            // idol.
            var done = Math.Min(amount, this.Idols[healthiest] - 1);
            this.Idols[healthiest] -= done;
            return done;
        }

        public bool Damaged => this.Idols.Any(h => h < IdolMax);

        /// The least-healed idol still below IdolMax (the mend's pick) or -1 when every idol is there.
        private int LowestBelowMax()
        {
            var pick = -1;
            for (var i = 0; i < this.Idols.Length; i++)
            {
                if (this.Idols[i] >= IdolMax)
                {
                    continue;
                }

                // The strict comparison keeps the first index on ties.
                if (pick < 0 || this.Idols[i] < this.Idols[pick])
                {
                    pick = i;
                }
            }

            return pick;
        }

        /// The healthiest idol above 1 (the wound's pick) or -1 when none stands above.
        private int HealthiestAboveOne()
        {
            var pick = -1;
            for (var i = 0; i < this.Idols.Length; i++)
            {
                if (this.Idols[i] <= 1)
                {
                    continue;
                }

                // The strict comparison keeps the first index on ties, which is why Damage and
                // DamageIdol pick the lowest-numbered idol among equals.
                if (pick < 0 || this.Idols[i] > this.Idols[pick])
                {
                    pick = i;
                }
            }

            return pick;
        }
    }

    /// The battle a single battle node is fighting right now.
    public sealed class RoadBattle
    {
        public RoadBattle(string node, string encounter, StopKind kind, int number)
        {
            this.Node = node;
            this.Encounter = encounter;
            this.Kind = kind;
            this.Number = number;
        }

        public string Node { get; }

        public string Encounter { get; }

        public StopKind Kind { get; }

        public int Number { get; }
    }
}
