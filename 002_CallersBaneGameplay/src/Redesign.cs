/*
 * Swaps a creature's attack and health by adding their differences. For example, 2 attack and 5
 * health get +3 attack and −3 health, ending at 5 and 2.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class Redesign : EnchantmentRule {

        protected override SelectableTiles SelectableTilesRaw() {
            return AllCreaturesSel();
        }
        
        protected override List<Effect> Enchant(Unit unit) {
            var hp = unit.Hp();
            var ap = unit.Ap();
            Add(new IncAp(unit, hp-ap));
            Add(new IncHp(unit, ap-hp));
            return new List<Effect>();
        }
    }
}
