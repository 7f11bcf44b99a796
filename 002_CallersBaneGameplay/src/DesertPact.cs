/*
 * While the rule is active, it adds an Ap-only modifier rule that gives +1 Ap to any unit that has
 * pillage or a dominion rule.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class DesertPact : PersistentRule
    {
        public DesertPact(int rounds) : base(rounds)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            ruleContainer.Add(new DesertPactModifier());
            return new List<Effect>();
        }

        private class DesertPactModifier : ModifierRule
        {
            public DesertPactModifier()
            {
            }

            public override HashSet<ModifierType> Types()
            {
                return ModifierTypes.OnlyAp;
            }

            public override bool AppliesTo(Unit other)
            {
                // AppliesTo checks only pillage or a dominion rule and never the unit's owner.
                return RuleUtil.HasPillage(other) || other.HasDominionRule();
            }

            public override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
            {
                // Adds a flat +1 to whatever value comes in. Types limits this change to Ap.
                return val + 1;
            }
        }
    }
}
