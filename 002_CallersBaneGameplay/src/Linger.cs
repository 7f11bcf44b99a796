/*
 * Persistent rule with no effect of its own. It lasts the given number of rounds and passes that
 * number to the description. The Infinite overloads map to int.MaxValue, and LingerDummy carries
 * the same amount through AmountDummy.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class Linger : PersistentRule
    {
        private readonly int amount;

        public Linger(int amount) : base(amount)
        {
            this.amount = amount;
        }

        public Linger(Infinite infinite) : this(int.MaxValue)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            return new List<Effect>();
        }

        public override void SetDescArgs(DescBuilder descBuilder)
        {
            descBuilder.Amount(amount);
            base.SetDescArgs(descBuilder);
        }
    }

    public class LingerDummy : AmountDummy
    {
        public LingerDummy(int amount) : base(amount)
        {
        }

        public LingerDummy(Infinite infinite) : base(int.MaxValue)
        {
        }
    }
}
