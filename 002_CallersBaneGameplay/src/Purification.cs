/*
 * Removes disenchantable enchantments from the chosen unit directly and returns no effects.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class Purification : AnyUnitSpell
    {
        protected override List<Effect> Eval(Tile t)
		{
            t.Unit.RemoveDisenchantables();
            return new List<Effect>();
		}
	}
}
