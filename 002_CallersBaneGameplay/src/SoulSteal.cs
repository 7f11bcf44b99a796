/*
 * Kills a creature with health 2 or less and creates a Mire Shambler token for the card's owner on
 * an empty tile of the caster's board.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class SoulSteal : AnyUnitSpell
	{
		private const int MAX_HEALTH = 2;

        protected override SelectableTiles SelectableTilesRaw()
		{
			TileSet set = new TileSet();
			foreach (Unit unit in Game.UnitFilter().Creatures())
			{
				// Only creatures are listed, and only those with Hp up to 2; e.g. Hp 2 qualifies
				// and Hp 3 does not.
				if (unit.Hp() <= 2)
				{
					set.Add(unit.Tile());
				}
			}

            return new SelectableTiles(set);
		}

		protected override List<Effect> Eval(Tile t)
		{
			List<Effect> effects = new List<Effect>();
            effects.AddRange(t.KillUnit(Card()));
            // EmptyTiles is evaluated after the kill, so the freed tile can be a candidate when
            // the target stood on the caster's board.
            effects.AddRange(UnitUtil.CreateToken(Game, Game.Cards.ByName("Mire Shambler"), Card().Owner, Player().Board.EmptyTiles(), null));
			return effects;
		}
	}
}
