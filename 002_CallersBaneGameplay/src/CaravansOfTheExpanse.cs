/*
 * While the rule is active, it turns on dominion-only conditional traits. It also gives +1 Ap to
 * the owner's units that pass the TrueDominion check. Both rules go into the same container.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class CaravansOfTheExpanse : PersistentRule
    {
        public CaravansOfTheExpanse(int rounds) : base(rounds)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            ruleContainer.Add(new EnableConditionalTraits(ModifierTypes.OnlyDominion));
            ruleContainer.Add(new Modifier(new And(new Side().Init(Player()), new TrueDominion()), new IncAp(1)));
            return new List<Effect>();
        }
    }
}
