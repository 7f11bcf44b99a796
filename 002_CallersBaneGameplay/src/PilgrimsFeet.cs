/*
 * Attaches IncHpOnMove to any chosen creature and returns no immediate effects.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class PilgrimsFeet : EnchantmentRule {
        protected override SelectableTiles SelectableTilesRaw() {
            return AllCreaturesSel();
        }
        
        protected override List<Effect> Enchant(Unit unit) {
            Add(new IncHpOnMove(unit));
            return new List<Effect>();
        }
    }
}
