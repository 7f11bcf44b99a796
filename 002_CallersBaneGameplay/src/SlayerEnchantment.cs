/*
 * Can target any creature. Enchanting attaches a Slayer rule bound to that unit and returns no
 * effects of its own.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment that grants slayer to a creature.
    public class SlayerEnchantment : EnchantmentRule {
        protected override SelectableTiles SelectableTilesRaw() {
            return AllCreaturesSel();
        }

        protected override List<Effect> Enchant(Unit unit) {
            Add(new Slayer(unit));
            return new List<Effect>();
        }
    }
}
