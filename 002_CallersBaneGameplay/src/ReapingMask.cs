/*
 * Gives the unit +3 attack and +3 health. Its owner draws the next creature card whenever the
 * inherited kill rule fires for an enemy creature.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class ReapingMask : EnchantmentRule {
        protected override List<Effect> Enchant(Unit unit) {
            Add(new IncAp(unit, 3));
            Add(new IncHp(unit, 3));
            Add(new ReapingMaskRule(unit));
            return new List<Effect>();
        }
        
        private class ReapingMaskRule : UnitKilledTargetRule {
            
            public ReapingMaskRule(Unit unit) : base(unit) {}
            
            protected override bool IsTrigger(TerminateUnit e) {
                // All three checks must hold.
                return base.IsTrigger(e) 
                        && e.TargetUnit.Card.IsCreature()
                        && GameUtil.IsOpponent(Unit(), e.TargetUnit);
            }

            protected override List<Effect> Eval(TerminateUnit trigger) {
                // The draw is a direct call, so the returned list stays empty.
                CardUtil.DrawNextCreature(Unit().Player());
                return new List<Effect>();
            }
        }
    }
}
