/*
 * Kills a chosen friendly Beast. Every other friendly Beast gains the victim's Ap until end of
 * turn and is healed.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class SacrificeBeast : SpellRule
	{
		protected override SelectableTiles SelectableTilesRaw()
		{
			return new SelectableTiles(Player().UnitFilter().SubType(SubType.Beast).Tiles());
		}

		protected override List<Effect> Eval(DataMap data)
		{
			Tile fromTile = data.Tile1(Game);
			Unit sacrifice = fromTile.Unit;
			// Ap is read before the kill; e.g. sacrificing an Ap 3 Beast gives each other Beast +3
			// Ap.
			int sacrificed = sacrifice.Ap();
			List<Effect> effects = new List<Effect>();
			effects.AddRange(fromTile.KillUnit(Card()));
			// Exclude keeps the sacrificed unit out of the buff even if the filter still lists it.
			foreach (Unit unit in Player().UnitFilter().SubType(SubType.Beast).Exclude(sacrifice))
			{
				effects.AddRange(EnchantmentRule.BuffUnit(new IncApUntilEndOfTurnEnchantment(sacrificed), unit, Card()));
				// Each Beast passes its own tile to Heal.
				effects.AddRange(unit.Heal(unit.Tile(), Card()));
			}

            return effects;
		}

        public override TargetArea GetTargetArea()
		{
			return TargetArea.TILE;
		}
	}
}
