/*
 * Enchantment whose attack modifier adds 5 while Dominion.IsDominion holds for the unit and
 * otherwise leaves attack unchanged. The check is made on every evaluation.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class Favored : EnchantmentRule
    {
        protected override List<Effect> Enchant(Unit unit)
        {
            Add(new FavoredModifier(unit));
            return new List<Effect>();
        }

        class FavoredModifier : IncAp
        {
            public FavoredModifier(Unit unit)
                : base(unit, 0) { }

            public override int Modify(Unit other, ModifierType type, ModifierAttributes attr, int val)
            {
                if (!Dominion.IsDominion(Unit()))
                {
                    return val;
                }
                return val + 5;
            }
        }
    }
}
