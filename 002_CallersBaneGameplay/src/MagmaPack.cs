/*
 * Doubles the unit's attack by adding its current value, and adds a rule that kills it after it
 * attacks.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class MagmaPack : EnchantmentRule {
        protected override List<Effect> Enchant(Unit unit) {
            Add(new IncAp(unit, unit.Ap()));
            Add(new DieAfterAttack(unit));
            return new List<Effect>();
        }
    }
}
