/*
 * An always-available free ability. It adds the unit's current Ac to its player's available
 * Energy, then kills the unit.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {

	public class FulminationConduit : AbilityRule {

		protected override SelectableTiles SelectableTilesRaw() {
			return new SelectableTiles();
		}

		protected override bool IsAbilityActive() {
			return true;
		}

		protected override List<Effect> Eval(DataMap data) {
			// Energy is added directly, with Ac read before Kill builds its effects; an Ac of 3
			// grants 3 Energy.
			Player().Available.Inc(ResourceType.ENERGY, Unit().Ac());
			List<Effect> result = new List<Effect>();
			result.AddRange(Unit().Kill(Card()));
			return result;
		}

		protected override DisplayInfo GetDisplayInfo() {
			return new DisplayInfo("Sacrifice", "Add current Countdown to your current Energy.");
		}

		public override Resources Cost() {
			return AbilityRule.FREE;
		}
	}
}
