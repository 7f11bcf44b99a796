/*
 * Heals a friendly unit by 3, passing no source tile.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class StrengthInNumbers : FriendUnitSpell
	{
		protected override List<Effect> Eval(Tile t)
		{
			return t.Unit.Heal(null, 3, Card());
		}
	}
}
