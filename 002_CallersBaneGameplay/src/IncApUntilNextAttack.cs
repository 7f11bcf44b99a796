/*
 * Enchantment that adds a configurable attack change on top of a RemoveAfterNextAttackEnchantment
 * base.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class IncApUntilNextAttack : RemoveAfterNextAttackEnchantment
    {
        private readonly int amount;

        public IncApUntilNextAttack(int amount)
        {
            this.amount = amount;
        }
        
        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new IncAp(unit, amount));
            // Calls the base Enchant after adding the attack change so that the base's own setup
            // still happens.
            return base.Enchant(unit);
        }
    }
}
