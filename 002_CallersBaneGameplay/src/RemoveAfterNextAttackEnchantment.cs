/*
 * Adds an attack-phase rule that removes this enchantment from its unit when the rule runs. The
 * cast returns no effects of its own.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public abstract class RemoveAfterNextAttackEnchantment : EnchantmentRule {
        protected override List<Effect> Enchant(Unit unit) {
            Add(new RemoveAfterNextAttackRule(this, unit));
            return new List<Effect>();
        }
        
        public class RemoveAfterNextAttackRule : AttackPhaseRule {
            
            private readonly EnchantmentRule rule;
            
            public RemoveAfterNextAttackRule(EnchantmentRule rule, Unit unit) : 
                    base(unit) => this.rule = rule;

            public override List<Effect> Eval() {
                // Removes the enchantment through the enchantment's own unit, not through this
                // rule's unit.
                rule.Unit().RemoveEnchantmentRule(rule);
                return new List<Effect>();
            }
        }
    }
}
