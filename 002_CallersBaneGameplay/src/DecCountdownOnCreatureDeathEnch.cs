/*
 * Enchantment that only attaches a DecCountdownOnCreatureDeath rule to the unit and returns no
 * immediate effects.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class DecCountdownOnCreatureDeathEnch : EnchantmentRule
    {
        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new DecCountdownOnCreatureDeath(unit));
            return new List<Effect>();
        }
    }
}
