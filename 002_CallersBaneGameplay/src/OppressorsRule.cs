/*
 * Targets a row side. Every unit in the chosen tile's row loses its enchantments, then gets max
 * move -1 until end of turn.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class OppressorsRule : SpellRule
    {
        public override TargetArea GetTargetArea()
		{
			return TargetArea.ROW_SIDE;
		}

		protected override SelectableTiles SelectableTilesRaw()
		{
			return AllSel();
		}

		protected override List<Effect> Eval(DataMap data)
		{
			List<Effect> effects = new List<Effect>();
			foreach (Unit unit in data.Tile1(Game).Row().UnitFilter())
			{
				// Enchantments are stripped before the buff is added, so the new move penalty is
				// not cleared along with them.
				unit.RemoveEnchantments();
                effects.AddRange(EnchantmentRule.BuffUnit(new HornOfAges.DecMaxMoveUntilEndOfTurn(Card().Type.Name, 1), unit, Card()));
            }
            return effects;
		}
	}
}
