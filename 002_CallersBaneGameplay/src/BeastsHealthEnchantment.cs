/*
 * Attaches a self modifier that touches only HP. It adds the number of Beast-subtype units counted
 * from Board(), so the bonus follows that count. For example, a base HP of 3 with two Beasts
 * present reads as 5.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment for the bandicootSeery card.
    public class BeastsHealthEnchantment : EnchantmentRule {
        protected override List<Effect> Enchant(Unit unit) {
            Add(new BeastsHealthModifier(unit));
            return new List<Effect>();
        }

        private class BeastsHealthModifier : SelfModifier {
            internal BeastsHealthModifier(Unit unit) : base(unit) {
            }

            public override HashSet<ModifierType> Types() {
                return ModifierTypes.OnlyHp;
            }

            public override int Modify(Unit other, ModifierType type,
                    ModifierAttributes attr, int val) {
                return val + Board().UnitFilter().SubType(SubType.Beast).Count();
            }
        }
    }
}
