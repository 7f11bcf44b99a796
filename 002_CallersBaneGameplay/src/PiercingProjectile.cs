/*
 * Replaces the unit's attack with a piercing, forward, ranged one and adds 1 attack.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class PiercingProjectile : AttackRuleOverride {
        public PiercingProjectile() : base(new AttackForwardRangedPiercing()) {}
        
        protected override List<Effect> Enchant(Unit unit) {
            // Installs the attack override; the effects it returns are dropped.
            base.Enchant(unit);
            Add(new IncAp(unit, 1));
            
            return new List<Effect>();
        }
    }
}
