/*
 * A free ability used at Ac zero. The player draws one card, a chosen creature of theirs gets
 * ModifyAc(2), and the altar resets its own Ac.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {

	public class MysticAltar : AbilityRule {
		
		protected override SelectableTiles SelectableTilesRaw() {
			// Only the player's own creatures that pass the AcEnabled filter can be targeted.
			return new SelectableTiles(Player().UnitFilter().Creatures().AcEnabled().Tiles());
		}

		protected override List<Effect> Eval(DataMap data) {
			List<Effect> result = Player().DrawCards(1);
			Tile target = data.Tile1(Game);
			result.AddRange(target.Unit.ModifyAc(2));
			result.AddRange(Unit().ResetAc());
			return result;
		}
		
		protected override bool IsAbilityActive() {
			return Unit().Ac() == 0;
		}

		protected override DisplayInfo GetDisplayInfo() {
			return new DisplayInfo("Mystic Altar", "Target unit you control has its countdown increased by 2. Draw a scroll.");
		}

		public override Resources Cost() {
			return AbilityRule.FREE;
		}
	}
}
