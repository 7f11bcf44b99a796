/*
 * Lasts 4 rounds. A single composite modifier gives +1 Ap to the owner's units that have an attack
 * rule and cost at most 3.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class FjordsOfVigor : PersistentRule
    {
        public FjordsOfVigor() : base(4)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            ruleContainer.Add(new Modifier(new And(new Side().Init(Player()), new HasAttackRule(), new MaxCost(3)), new IncAp(1)));
            return new List<Effect>();
        }
    }
}
