/*
 * Enchants any creature so that its owner draws one card whenever the inherited kill rule fires
 * for a creature target. A DrawScrollOnDeath rule is added alongside it.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class MorbidCuriosity : EnchantmentRule {
        protected override SelectableTiles SelectableTilesRaw() {
            return AllCreaturesSel();
        }

        protected override List<Effect> Enchant(Unit unit) {
            Add(new MorbidCuriosityEventRule(unit));
            Add(new DrawScrollOnDeath(unit));
            
            return new List<Effect>();
        }
        
        private class MorbidCuriosityEventRule : UnitKilledTargetRule {
            
            public MorbidCuriosityEventRule(Unit unit) : base(unit) {}
            
            protected override bool IsTrigger(TerminateUnit du) {
                // Narrows the inherited condition so that only creature targets count.
                return base.IsTrigger(du) && du.TargetUnit.Card.IsCreature();
            }
    
            protected override List<Effect> Eval(TerminateUnit trigger) {
                return Unit().Player().DrawCards(1);
            }
        }
    }
}
