/*
 * Kills a friendly unit and refunds its cost to the caster's available resources.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class Nutrition : FriendUnitSpell
	{
        protected override List<Effect> Eval(Tile t)
		{
			Resources cost = t.Unit.Card.Cost();
			// The typed part of the cost is refunded as it is, and the generic part goes to
			// SPECIAL; e.g. 3 growth plus 2 generic refunds 3 growth and 2 special.
			int generic = cost.Generic;
			cost.Generic = 0;
			Player().Available.Add(cost);
			Player().Available.Inc(ResourceType.SPECIAL, generic);
			return t.KillUnit(Card());
		}
	}
}
