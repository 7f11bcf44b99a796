/*
 * Adds an armor modifier of 1 and 2 health to the unit, with no immediate effects.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class PlateArmor : EnchantmentRule {
        protected override List<Effect> Enchant(Unit unit) {
            Add(new ArmorModifier(unit, 1));
            Add(new IncHp(unit, 2));
            
            return new List<Effect>();
        }
    }
}
