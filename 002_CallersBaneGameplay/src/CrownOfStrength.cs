/*
 * Gives +2 HP and +1 AP, and adds the Knight subtype through a modifier whose target is only the
 * enchanted unit itself.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment for the knightsCrown card.
    public class CrownOfStrength : EnchantmentRule {
        protected override List<Effect> Enchant(Unit unit) {
            Add(new IncHp(unit, 2));
            Add(new IncAp(unit, 1));
            Add(new Modifier(new Self().Init(unit), new AddSubType(SubType.Knight)));
            return new List<Effect>();
        }
    }
}
