/*
 * Applies all of its effects at once when the enchantment is put on any chosen unit: 1 magical
 * damage, Ac lowered by 1 and Ap raised by 1.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class IronWhip : AnyUnitSpell
    {
        protected override List<Effect> Eval(Tile t)
		{
            return EnchantmentRule.BuffUnit(new IronWhipEnchantment(), t.Unit, Card());
		}

		internal class IronWhipEnchantment : UntilEndOfTurnEnchantment
		{
			internal IronWhipEnchantment()
			{
			}

			protected override List<Effect> Enchant(Unit unit)
			{
				List<Effect> effects = new List<Effect>();
                effects.AddRange(unit.Damage(AttackType.UNDEFINED, DamageType.MAGICAL, 1, Card()));
                effects.AddRange(unit.ModifyAc(-1));
                // Damage and the Ac change are returned as immediate effects, while the Ap
                // increase is added as a modifier held by the until-end-of-turn enchantment.
                Add(new IncAp(unit, +1));
				return effects;
			}
		}
	}
}
