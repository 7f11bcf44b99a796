namespace CallersBane.Server.Campaign
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// One consequence a road-trial card spells out: its kind, its amount, and the card's name.
    public sealed class RoadEffect
    {
        public RoadEffect(RoadEffectKind kind, int amount, string name)
            : this(kind, amount, name, 0, None, None)
        {
        }

        /// <summary>
        /// Sets only the target; chance stays 0 and both branches stay empty.
        /// </summary>
        public RoadEffect(RoadEffectKind kind, int amount, string name, string target)
            : this(kind, amount, name, 0, None, None)
        {
            this.Target = target;
        }

        public RoadEffect(RoadEffectKind kind, int amount, string name, double chance,
            IEnumerable<RoadEffect> win, IEnumerable<RoadEffect> lose)
        {
            this.Kind = kind;
            this.Amount = amount;
            this.Name = name;
            this.Chance = chance;
            // Null branches become empty arrays, so Win and Lose are never null, and later changes
            // to the caller's sequences do not reach them.
            this.Win = (win ?? None).ToArray();
            this.Lose = (lose ?? None).ToArray();
        }

        public RoadEffectKind Kind { get; }

        public int Amount { get; }

        public string Name { get; }

        /// The named idol the effect targets; null when none is named.
        public string Target { get; }

        /// IF_ROUND_WON's chance.
        public double Chance { get; }

        /// IF_ROUND_WON's two branches.
        public IReadOnlyList<RoadEffect> Win { get; }

        public IReadOnlyList<RoadEffect> Lose { get; }

        private static readonly RoadEffect[] None = Array.Empty<RoadEffect>();
    }
}
