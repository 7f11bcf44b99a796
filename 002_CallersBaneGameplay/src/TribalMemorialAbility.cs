/*
 * An always-available ability costing 2 Energy. It adds 1 Growth to the player's output at once
 * and returns the effects of killing this unit.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {

	public class TribalMemorialAbility : AbilityRule {
		
		private static readonly AbilityRule.DisplayInfo info = new AbilityRule.DisplayInfo("Pay 2 Energy", "Pay 2 Energy to destroy ${NAME} and increase Growth by 1.");
		
		public TribalMemorialAbility() : base(int.MaxValue) {
		}
		
		protected override SelectableTiles SelectableTilesRaw() {
			return new SelectableTiles();
		}

		protected override List<Effect> Eval(DataMap data) {
			// Growth goes to Output rather than Available, unlike the Energy in
			// FulminationConduit.
			Unit().Player().Output.Inc(ResourceType.GROWTH, 1);
			return Unit().Kill(Unit().Card);
		}

		protected override bool IsAbilityActive() {
			return true;
		}
		
		protected override DisplayInfo GetDisplayInfo() {
			return info;
		}

		public override Resources Cost() {
			return new Resources(ResourceType.ENERGY, 2);
		}
	}
}
