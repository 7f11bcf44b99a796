/*
 * Lasts 4 rounds. An Ap-only modifier gives Knight units extra Ap for every other unit sharing
 * their row, worked out each time their Ap is modified.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class FieldsOfStrife : PersistentRule
    {
        public FieldsOfStrife() : base(4)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            ruleContainer.Add(new FieldsOfStrifeModifier());
            return new List<Effect>();
        }

        private class FieldsOfStrifeModifier : ModifierRule
        {
            public FieldsOfStrifeModifier()
            {
            }

            public override HashSet<ModifierType> Types()
            {
                return ModifierTypes.OnlyAp;
            }

            public override bool AppliesTo(Unit other)
            {
                return other.IsSubType(SubType.Knight);
            }

            public override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
            {
                // The Knight's own row is counted, hence the -1. Example: a Knight with two other
                // units in its row gets a count of 3 and therefore +2. A Knight alone gets +0.
                return val + other.Tile().Row().UnitFilter().Count() - 1;
            }
        }
    }
}
