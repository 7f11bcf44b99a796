/*
 * Gives the unit +2 HP and +2 AP through lasting rules, and returns the effects of raising its
 * armor by 1 at once.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment for the earthenBearPaw card.
    public class BearPaw : EnchantmentRule {
        protected override List<Effect> Enchant(Unit unit) {
            Add(new IncHp(unit, 2));
            Add(new IncAp(unit, 2));
            return unit.ModifyAc(1);
        }
    }
}
