/*
 * Lowers the chosen unit's Ac by 3.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class Speed : AnyUnitSpell
	{
        protected override List<Effect> Eval(Tile t)
		{
			return t.Unit.ModifyAc(-3);
		}
	}
}
