using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	/// <summary>
	/// Gives Slayer, lasting until the next attack, to each of the caster's creatures that has an
	/// attack rule and Ap of at most 1.
	/// </summary>
	public class Onslaught : UntargetedSpell
    {
        protected override List<Effect> Eval()
        {
			List<Effect> effects = new List<Effect>();
			foreach (Unit unit in Player().UnitFilter().Creatures())
			{
				// Ap 0 or 1 qualifies; Ap 2 or more does not, and creatures without an attack rule
				// are skipped.
				if (unit.HasAttackRule() && unit.Ap() <= 1)
				{
					effects.AddRange(EnchantmentRule.BuffUnit(new OnslaughtEnchantment(), unit, Card()));
				}
			}
			return effects;
        }

        internal class OnslaughtEnchantment : RemoveAfterNextAttackEnchantment
		{
			internal OnslaughtEnchantment()
			{
			}

			protected override List<Effect> Enchant(Unit unit)
			{
				Add(new Slayer(unit));
				// Returning base.Enchant keeps whatever effects the parent enchantment produces,
				// in addition to Slayer.
				return base.Enchant(unit);
			}
		}
	}
}
