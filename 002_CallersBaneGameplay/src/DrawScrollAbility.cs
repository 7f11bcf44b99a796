/*
 * A free, untargeted ability used at Ac zero. It draws one card for the unit's player and resets
 * the unit's Ac, with the draw effects first in the returned list.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {

	public class DrawScrollAbility : AbilityRule {

		protected override SelectableTiles SelectableTilesRaw() {
			return new SelectableTiles();
		}

		protected override List<Effect> Eval(DataMap data) {
			List<Effect> result = Unit().Player().DrawCards(1);
			result.AddRange(Unit().ResetAc());
			return result;
		}

		protected override bool IsAbilityActive() {
			return Unit().Ac() == 0;
		}

		protected override DisplayInfo GetDisplayInfo() {
			return new DisplayInfo("Draw Scroll", "Draw a scroll.");
		}

		public override Resources Cost() {
			return AbilityRule.FREE;
		}
	}
}
