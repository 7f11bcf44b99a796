/*
 * Draws a card, then swaps the first and last units in the chosen tile's row side if both can be
 * affected.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class Reversal : SpellRule
	{
        public override TargetArea GetTargetArea()
		{
			return TargetArea.ROW_SIDE;
		}

		protected override SelectableTiles SelectableTilesRaw()
		{
			return AllSel();
		}

		protected override List<Effect> Eval(DataMap data)
		{
			TileSet unitTiles = data.Tile1(Game).Row().UnitFilter().Tiles();
			List<Effect> effects = new List<Effect>();
			effects.AddRange(Player().DrawCards(1));
			// At least two units are needed; with one or none, only the draw happens.
			if (unitTiles.Size() >= 2)
			{
				// The ends come from the order of unitTiles; e.g. with three units the first and
				// third swap and the middle one stays.
				Tile first = unitTiles.Get(0);
				Tile last = unitTiles.Get(unitTiles.Size() - 1);
				if (CanAffect(first.Unit) && CanAffect(last.Unit))
				{
					effects.AddRange(first.Swap(last));
				}
			}
            return effects;
		}
	}
}
