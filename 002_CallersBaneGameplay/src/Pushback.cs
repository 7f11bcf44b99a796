/*
 * Removes the chosen unit from the board and puts its card into the hand of that unit's player.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class Pushback : AnyUnitSpell
	{
        protected override List<Effect> Eval(Tile t)
        {
            List<Effect> effects = new List<Effect>();
            // t.Unit.Player() is evaluated before RemoveUnit runs, so the hand is looked up while
            // the unit is still on the tile.
            t.Unit.Player().Hand.AddCard(t.RemoveUnit(effects).Card);
            effects.Add(new UnsummonUnit(t));
            return effects;
		}
	}
}
