/*
 * Adds 2 health to the unit, then returns 1 damage to the idol in the same row on the unit's
 * board.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class Regeniture : EnchantmentRule {
        
        protected override List<Effect> Enchant(Unit unit) {
            Add(new IncHp(unit, 2));
            int row = unit.Tile().Position.Row;
            return unit.Tile().Board.Idols[row].Damage(1, Card());
        }
    }
}
