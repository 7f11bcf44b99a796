/*
 * Adds DealPoison and BitterPoison rules to the unit. The subclass below is the same enchantment,
 * limited to creature targets.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class Poisonous : EnchantmentRule {
        protected override List<Effect> Enchant(Unit unit) {
            Add(new DealPoison(unit));
            Add(new BitterPoison(unit));
            return new List<Effect>();
        }
    }
    public class PoisonousEnch : Poisonous {
        protected override SelectableTiles SelectableTilesRaw() {
            return AllCreaturesSel();
        }
    }
}
