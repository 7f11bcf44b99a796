/*
 * A free, untargeted ability. Once the unit's Ac is zero, it returns the effects of killing the
 * unit, with its own card as the source.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {

	public class SacrificeSelf : AbilityRule {

		protected override SelectableTiles SelectableTilesRaw() {
			return new SelectableTiles();
		}

		protected override List<Effect> Eval(DataMap data) {
			return Unit().Kill(Card());
		}
		
		protected override bool IsAbilityActive() {
			return Unit().Ac() == 0;
		}

		protected override DisplayInfo GetDisplayInfo() {
			return new DisplayInfo("Sacrifice", "This unit sacrifices itself.");
		}

		public override Resources Cost() {
			return AbilityRule.FREE;
		}
	}
}
