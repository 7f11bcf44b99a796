/*
 * Puts a random-move attack rule at the front of the unit's rules for that rule's phase. The rule
 * is active only while the unit should attack, and removing the enchantment takes it back out.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class ShamblerSickness : EnchantmentRule {
        private PhaseRule shamblerAttack;
        
        protected override SelectableTiles SelectableTilesRaw() {
            return new SelectableTiles(Game.UnitFilter().AttackRule().Tiles());
        }
        
        protected override List<Effect> Enchant(Unit unit) {
            shamblerAttack = new ShamblerSicknessAttack(unit);
            // Index 0 makes this rule run before the unit's other rules in that phase.
            unit.Rules().PhaseRules(shamblerAttack.GetPhase()).Insert(0, shamblerAttack);
            return new List<Effect>();
        }
        
        public override void OnRemove() {
            // Removes the instance stored by Enchant, so OnRemove relies on Enchant having run
            // first.
            Unit().Rules().PhaseRules(shamblerAttack.GetPhase()).Remove(shamblerAttack);
            base.OnRemove();
        }
        
        private class ShamblerSicknessAttack : AttackMoveRandomly {
            
            public ShamblerSicknessAttack(Unit unit) : base(unit) {}

            public override bool IsActive() {
                return Unit().ShouldAttack();
            }
        }
    }
}
