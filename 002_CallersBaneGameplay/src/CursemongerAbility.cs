/*
 * Once the unit's Ac is zero, this free ability lets it pick any unit on the board, give it Curse
 * 2 through EnchantmentRule.BuffUnit, and reset its own Ac.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {

	public class CursemongerAbility : AbilityRule {
		
		private const int CURSE_AMOUNT = 2;
		
		protected override SelectableTiles SelectableTilesRaw() {
			return new SelectableTiles(Game.UnitFilter().Tiles());
		}

		protected override List<Effect> Eval(DataMap data) {
			List<Effect> result = new List<Effect>();
			// Tile1 is the single tile picked from the game-wide unit set offered by
			// SelectableTilesRaw.
			Unit unit = data.Tile1(Game).Unit;
			result.AddRange(EnchantmentRule.BuffUnit(new Curse(CURSE_AMOUNT), unit, Card()));
			result.AddRange(Unit().ResetAc());
			return result;
		}
		
		protected override bool IsAbilityActive() {
			return Unit().Ac() == 0;
		}

		public override Resources Cost() {
			return AbilityRule.FREE;
		}

		protected override DisplayInfo GetDisplayInfo() {
			return new DisplayInfo("Curse", "Give Curse " + CURSE_AMOUNT + " to target unit.");
		}
	}
}
