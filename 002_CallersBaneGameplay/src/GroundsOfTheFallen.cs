/*
 * Persistent rule lasting 5 rounds. Its Eval registers no rules and returns no effects.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class GroundsOfTheFallen : PersistentRule
    {
        public GroundsOfTheFallen() : base(5)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            return new List<Effect>();
        }
    }
}
