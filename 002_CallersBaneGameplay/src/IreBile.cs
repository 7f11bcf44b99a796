/*
 * Gives every unit on both sides a one-turn fading enchantment that raises Ap by 1 and adds a +1
 * curse modifier. The two sides differ only in which turn the fade is evaluated on.
 */
using System.Collections.Generic;
using CallersBane;

namespace CallersBane.Gameplay
{
	public class IreBile : UntargetedSpell
	{
        protected override List<Effect> Eval()
		{
			List<Effect> effects = new List<Effect>();
			foreach (Unit unit in Player().Units())
			{
				effects.AddRange(EnchantmentRule.BuffUnit(new IreBileEnchantment(false), unit, Card()));
			}
			foreach (Unit opponentUnit in Opponent().Units())
			{
				effects.AddRange(EnchantmentRule.BuffUnit(new IreBileEnchantment(true), opponentUnit, Card()));
			}
			return effects;
		}

        private class IreBileEnchantment : FadingEnchantmentRule
		{
			/// <summary>
			/// activeTurn is true only for the opponent's units, so their enchantment is evaluated
			/// on the ACTIVE turn, while the caster's units use PASSIVE.
			/// </summary>
			public IreBileEnchantment(bool activeTurn) : base(1, activeTurn ? EnchantmentRule.EvaluateTurn.ACTIVE : EnchantmentRule.EvaluateTurn.PASSIVE, true)
			{
			}

			protected override List<Effect> Enchant(Unit unit)
			{
				Add(new IncAp(unit, +1));
				Add(new CurseModifier(unit, +1));
				// Both modifiers are registered through Add, so the returned list stays empty.
				return new List<Effect>();
			}
		}
	}
}
