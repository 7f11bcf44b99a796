/*
 * Replaces each selected friendly creature with a freshly spawned Monstrosity through
 * KillAndSpawn.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class MonstrositySpawner : SequentialSpellRule
	{
		protected override SelectableTiles SelectableTilesRaw()
		{
            return PlayerCreaturesSel();
		}

		protected override bool Include(Tile tile)
		{
			// A tile qualifies only if the base rule accepts it and the card of its unit is a
			// creature.
			return base.Include(tile) && tile.Unit.Card.IsCreature();
		}

		protected override List<Effect> Eval(TileSet targetTiles)
		{
			List<Effect> effects = new List<Effect>();
           // Each target tile is handled independently, and effects accumulate in the iteration
           // order of the set.
           foreach(Tile tile in targetTiles) {
                effects.AddRange(UnitUtil.KillAndSpawn(tile.Unit, Card(), Game.Cards.ByName("Monstrosity")));
            }
            return effects;
		}
    }
}
