/*
 * Enchants any creature with +5 attack and an armor increase equal to its current base armor, so
 * base armor 2 gets +2 and ends at 4.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class Machinated : EnchantmentRule {
        protected override SelectableTiles SelectableTilesRaw() {
            return AllCreaturesSel();
        }

        protected override List<Effect> Enchant(Unit unit) {
            Add(new IncAp(unit, 5));
            Add(new IncBaseAc(unit, unit.BaseAc()));

            return new List<Effect>();
        }
    }
}
