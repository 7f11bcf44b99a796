/*
 * For the rest of the turn, gives a creature that has an attack rule a continuous forward attack.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class RelentlessUntilEndOfTurn : UntilEndOfTurnEnchantment {
        
        /// <summary>
        /// One override instance is created per enchantment.
        /// </summary>
        private readonly AttackRule relentlessOverride = new AttackForwardContinuous();
        
        protected override SelectableTiles SelectableTilesRaw() {
            return new SelectableTiles(Game.UnitFilter().Creatures().AttackRule().Tiles());
        }
        
        protected override List<Effect> Enchant(Unit unit) {
            // Skipped when the override cannot apply, which leaves the unit's attack unchanged.
            if (relentlessOverride.CanOverride(unit)) {
                relentlessOverride.Init(unit);
                Add(relentlessOverride);
            }
            
            return new List<Effect>();
        }
    }
}
