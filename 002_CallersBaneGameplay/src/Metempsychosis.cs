/*
 * Re-creates the chosen unit from its own card on the same tile and carries over its current Ac.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class Metempsychosis : AnyUnitSpell
	{
		protected override List<Effect> Eval(Tile tile)
        {
            List<Effect> effects = new List<Effect>();
			// Ac is read before the unit is removed, e.g. a unit at Ac 2 comes back at Ac 2.
			int hp = tile.Unit.Ac();
			Unit remove = tile.RemoveUnit(effects);
            Card card = remove.Card;
            effects.Add(new UnsummonUnit(tile));
            effects.AddRange(Unit.CreateUnit(Game, card, tile));
			Unit newUnit = tile.Unit;
			// CreateUnit can leave the tile empty, so the Ac is restored only when a new unit is
			// present.
			if (newUnit != null)
			{
				effects.AddRange(newUnit.SetAc(hp));
			}
            return effects;
		}
	}
}
