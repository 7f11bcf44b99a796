/*
 * Replaces the unit's attack with a continuous forward attack and adds 1 attack. Effects returned
 * by base.Enchant are discarded.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class Relentless : AttackRuleOverride {
        public Relentless() : base(new AttackForwardContinuous()) {}

        protected override List<Effect> Enchant(Unit unit) {
            base.Enchant(unit);
            Add(new IncAp(unit, 1));
            
            return new List<Effect>();
        }
    }
}
