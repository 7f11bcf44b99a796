/*
 * Lasts 4 rounds. An Ap-only modifier rule gives +2 Ap to units with pillage. Types limits the
 * modifier to Ap, and AppliesTo limits it to pillage units.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class FodderPit : PersistentRule
    {
        public FodderPit() : base(4)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            ruleContainer.Add(new FodderPitModifier());
            return new List<Effect>();
        }

        private class FodderPitModifier : ModifierRule
        {
            public FodderPitModifier()
            {
            }

            public override HashSet<ModifierType> Types()
            {
                return ModifierTypes.OnlyAp;
            }

            public override bool AppliesTo(Unit other)
            {
                // Pillage is the only condition checked here; the unit's owner is never checked.
                return RuleUtil.HasPillage(other);
            }

            public override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
            {
                return val + 2;
            }
        }
    }
}
