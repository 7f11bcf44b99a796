/*
 * Lowers Ac by 1 on each of the caster's Undead units. Those that also have an attack rule get +2
 * Ap until end of turn.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class RestlessBones : UntargetedSpell
    {
        protected override List<Effect> Eval()
        {
            List<Effect> effects = new List<Effect>();
            foreach (Unit unit in Player().UnitFilter().SubType(SubType.Undead))
            {
                effects.AddRange(unit.ModifyAc(-1));
                // Undead without an attack rule still get the Ac reduction but no Ap buff.
                if (unit.HasAttackRule())
                {
                    effects.AddRange(EnchantmentRule.BuffUnit(new RestlessBonesPower(), unit, Card()));
                }
            }
            return effects;
        }

        internal class RestlessBonesPower : UntilEndOfTurnEnchantment
        {
            internal RestlessBonesPower()
            {
            }

            protected override List<Effect> Enchant(Unit unit)
            {
                // The Ap boost is added as a modifier, so Enchant returns an empty list.
                Add(new IncAp(unit, 2));
                return new List<Effect>();
            }
        }
    }
}
