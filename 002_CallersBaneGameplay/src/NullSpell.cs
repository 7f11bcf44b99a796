/*
 * Defines a spell with no selectable tiles, no effects and an UNDEFINED target area. It can be
 * used wherever a SpellRule is required that does nothing.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class NullSpell : SpellRule
	{
		protected override SelectableTiles SelectableTilesRaw()
		{
			return new SelectableTiles();
		}

		protected override List<Effect> Eval(DataMap data)
		{
			return new List<Effect>();
		}

        public override TargetArea GetTargetArea()
		{
			return TargetArea.UNDEFINED;
		}
	}
}
