/*
 * Enchantment that lowers the unit's base countdown by 1 through an IncBaseAc modifier and returns
 * no immediate effects.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class DecBaseCountdown : EnchantmentRule
    {
        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new IncBaseAc(unit, -1));
            return new List<Effect>();
        }
    }
}
