/*
 * Gives a creature +1 move for the turn and lowers its Ac by 1.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class RoastedBeanPotion : AnyUnitSpell
	{
		protected override SelectableTiles SelectableTilesRaw()
		{
			return AllCreaturesSel();
		}

		protected override List<Effect> Eval(Tile t)
		{
			Unit target = t.Unit;
			List<Effect> effects = new List<Effect>();
			// The target's own card is passed as the buff source, not this spell's card.
			effects.AddRange(EnchantmentRule.BuffUnit(new IncMoveTemp(Card().Type.Name, 1), target, target.Card));
			effects.AddRange(target.ModifyAc(-1));
			return effects;
		}
	}
}
