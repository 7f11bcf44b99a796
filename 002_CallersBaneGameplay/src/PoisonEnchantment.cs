/*
 * Deals 1 poison damage to the unit at each turn begin and supplies the enchantment's tooltip
 * text.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class PoisonEnchantment : EnchantmentRule, IPoisonEnchantment {
        private const int damagePerTurn = 1;

        protected override List<Effect> Enchant(Unit unit) {
            Add(new DamageAtTurnBegin(unit, DamageType.POISON, damagePerTurn, Card()));
            return new List<Effect>();
        }
        
        public override EnchantmentInfo GetEnchantmentInfo() {
            // The text is built from damagePerTurn, so changing the constant keeps the description
            // in step.
            return new EnchantmentInfo("Poison", $"Unit takes {damagePerTurn} damage at the beginning of owner's turn.", 
                                       GetEnchantmentType());
        }
        
    }
}
