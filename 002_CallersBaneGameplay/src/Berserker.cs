/*
 * Adds an IncAp that starts at 0, plus a rule that raises it by one each time the unit is damaged.
 * For example, three hits give +3 AP, and the gain lasts as long as the IncAp rule stays.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment for the berserker.
    public class Berserker : EnchantmentRule {
        protected override List<Effect> Enchant(Unit unit) {
            // The same IncAp instance is given to the event rule, and changing its amount there is
            // what changes the unit's AP.
            IncAp incAp = new IncAp(unit, 0);
            Add(new BerserkerEventRule(unit, incAp));
            Add(incAp);
            return new List<Effect>();
        }

        internal class BerserkerEventRule : UnitDamagedRule {
            private readonly IncAp incAp;

            public BerserkerEventRule(Unit unit, IncAp incAp) : base(unit) {
                this.incAp = incAp;
            }

            public override List<Effect> Eval(Effect trigger) {
                incAp.SetAmount(incAp.Amount() + 1);
                return new List<Effect>();
            }
        }
    }
}
