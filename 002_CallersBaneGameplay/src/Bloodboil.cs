/*
 * First replenishes through the ReplenishDummy helper. It then gives the unit an IncAp that starts
 * at 0, which its event rule raises by 2 each time the unit is damaged; two hits give +4 AP.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment for the Bloodboil card.  Reuses the existing replenish
    // dummy rule instance.
    public class Bloodboil : EnchantmentRule {
        protected override List<Effect> Enchant(Unit unit) {
            ReplenishDummy.Replenish(Card(), Player());
            // This instance is shared with the event rule, whose SetAmount calls change the unit's
            // AP without adding new rules.
            IncAp incAp = new IncAp(unit, 0);
            Add(new BloodBoilEventRule(unit, incAp));
            Add(incAp);
            return new List<Effect>();
        }

        internal class BloodBoilEventRule : UnitDamagedRule {
            private readonly IncAp incAp;

            public BloodBoilEventRule(Unit unit, IncAp incAp) : base(unit) {
                this.incAp = incAp;
            }

            public override List<Effect> Eval(Effect trigger) {
                incAp.SetAmount(incAp.Amount() + 2);
                return new List<Effect>();
            }
        }
    }
}
