/*
 * Enchantment that gives the unit -2 attack and has the caster draw 1 card, returning the draw as
 * its enchant effects.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class Languid : EnchantmentRule
    {
        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new IncAp(unit, -2));
            return Player().DrawCards(1);
        }
    }
}
