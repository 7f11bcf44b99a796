/*
 * Moves one of the caster's structures to an empty tile on the caster's side by teleport and
 * lowers its Ac by 1.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class RefinedStrategy : SpellRule
    {
        protected override SelectableTiles SelectableTilesRaw()
        {
            // The first selection is a structure and the second an empty tile; Eval reads them as
            // Tile1 and Tile2.
            return new SelectableTiles(PlayerStructuresSel().Tiles1(), PlayerEmptySel().Tiles1());
        }

        protected override List<Effect> Eval(DataMap data)
        {
            Tile from = data.Tile1(Game);
            Tile to = data.Tile2(Game);
            List<Effect> effects = new List<Effect>();
            // The unit is captured before the teleport, so it can still be reached for the Ac
            // change afterwards.
            Unit unit = from.Unit;
            effects.AddRange(from.Teleport(to));
            effects.AddRange(unit.ModifyAc(-1));
            return effects;
        }
    }
}
