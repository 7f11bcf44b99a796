/*
 * Enchants any creature by attaching PestisStrengthModifier and PestisSummonOnKill to it. The cast
 * itself returns no effects.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class Pestis : EnchantmentRule {
        
        protected override SelectableTiles SelectableTilesRaw() {
            return AllCreaturesSel();
        }
        
        protected override List<Effect> Enchant(Unit unit) {
            Add(new PestisStrengthModifier(unit));
            Add(new PestisSummonOnKill(unit));

            return new List<Effect>();
        }
    }
}
