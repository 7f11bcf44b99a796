/*
 * Lowers the unit's attack and health by 1 each, adds a curse modifier of 1 and removes one move
 * use. Removing the enchantment restores that move use.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class NurusNeedle : EnchantmentRule {

        protected override List<Effect> Enchant(Unit unit) {
            Add(new IncAp(unit, -1));
            Add(new IncHp(unit, -1));
            Add(new CurseModifier(unit, 1));
            
            // This is a direct change rather than an added rule, so OnRemove must undo it by hand.
            unit.MoveAbility().DecMaxUsages(1);
            
            return new List<Effect>();
        }
        
        public override void OnRemove() {
            Unit().MoveAbility().IncMaxUsages(1);    
            base.OnRemove();
        }
    }
}
