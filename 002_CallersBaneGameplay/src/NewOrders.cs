/*
 * Gives each of the caster's units +1 move for the turn through IncMoveTemp.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class NewOrders : UntargetedSpell
	{
        protected override List<Effect> Eval()
		{
			List<Effect> effects = new List<Effect>();
			foreach (Unit unit in Player().Units())
			{
				// The unit's own card, not this spell's card, is passed as the buff source.
				effects.AddRange(EnchantmentRule.BuffUnit(new IncMoveTemp(Card().Type.Name, 1), unit, unit.Card));
			}
			return effects;
		}
	}
}
