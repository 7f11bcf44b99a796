/*
 * While the rule is active, it adds a modifier that gives +2 Ap to the owner's Human units whose
 * faction is not ORDER. Eval itself returns no effects.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class BorderPact : PersistentRule
    {
        public BorderPact(int rounds) : base(rounds)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            ruleContainer
                .Add(new Modifier(new And(new Side().Init(Player()), new SubTypeTarget(SubType.Human), new Not(new Faction(ResourceType.ORDER))), new IncAp(2)));
            return new List<Effect>();
        }
    }
}
