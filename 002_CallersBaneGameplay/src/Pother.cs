/*
 * Moves the chosen unit onto an adjacent tile it can enter under the Underfoot rules, then draws a
 * card for the caster.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class Pother : AnyUnitSpell
	{
        protected override List<Effect> Eval(Tile from)
		{
            List<Effect> effects = new List<Effect>();
			if (from.Unit.Card.IsSameType(Game.Cards.ByName("Lockling Brood")))
			{
                // Special case, "underfoot" state is weird
                effects.AddRange(from.KillUnit(from.Unit.Card));
                effects.AddRange(Player().DrawCards(1));
                return effects;
			}

            // Only neighbours that Underfoot.Enterable accepts for this unit's underfoot state are
            // candidates.
            TileSet underfootTiles = Underfoot.Enterable(from.Adjacent(), Underfoot.Is(from.Unit));
			// With no enterable neighbour the unit stays where it is, but the card is still drawn.
			if (underfootTiles.Size() > 0)
			{
				Tile to = underfootTiles.Choice();
				effects.AddRange(from.MoveUnitOnto(to));
			}
            effects.AddRange(Player().DrawCards(1));
            return effects;
        }
	}
}
