/*
 * Gives each opponent unit -3 Ap through a fading enchantment with a count of 2.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class SickeningFumes : UntargetedSpell
	{
		protected override List<Effect> Eval()
		{
			List<Effect> effects = new List<Effect>();
			foreach (Unit unit in Opponent().Units())
			{
				effects.AddRange(EnchantmentRule.BuffUnit(new SickeningFumesEffect(), unit, Card()));
			}
			return effects;

		}

		private class SickeningFumesEffect : FadingEnchantmentRule
		{
			/// <summary>
			/// ACTIVE_PASSIVE has the fade evaluated on both the active and the passive turn,
			/// unlike the single-turn setting.
			/// </summary>
			public SickeningFumesEffect() : base(2, EvaluateTurn.ACTIVE_PASSIVE, true)
			{
			}

			protected override List<Effect> Enchant(Unit unit)
			{
				Add(new IncAp(unit, -3));
				return new List<Effect>();
			}
		}
    }
}
