/*
 * Temporary enchantment that adds a configurable attack change. Its end-of-turn lifetime comes
 * from UntilEndOfTurnEnchantment.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class IncApUntilEndOfTurnEnchantment : UntilEndOfTurnEnchantment
    {
        private readonly int amount;

        public IncApUntilEndOfTurnEnchantment(int amount)
        {
            this.amount = amount;
        }

        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new IncAp(unit, amount));
            return new List<Effect>();
        }
    }
}
