/*
 * An untargeted ability that spends cost Energy to change the unit's Ac by amount. It is offered
 * only while Ac is above zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace CallersBane.Gameplay {

	public class EnergyCountdownAbility : AbilityRule {
		
		private readonly AbilityRule.DisplayInfo info;
		private readonly int cost;
		private readonly int amount;

		public EnergyCountdownAbility(int cost, int amount) : base(int.MaxValue) {
			this.cost = cost;
			this.amount = amount;
			// The text shows the magnitude of amount: cost 2 with amount -1 reads "Pay 2 Energy to
			// decrease Countdown by 1".
			info = new AbilityRule.DisplayInfo("Pay " + cost + " Energy", "Pay " + cost + " Energy to decrease Countdown by " + Math.Abs(amount));
		}

		protected override SelectableTiles SelectableTilesRaw() {
			return new SelectableTiles();
		}

		protected override List<Effect> Eval(DataMap data) {
			return Unit().ModifyAc(amount);
		}

		protected override bool IsAbilityActive() {
			return Unit().Ac() > 0;
		}

		protected override DisplayInfo GetDisplayInfo() {
			return info;
		}
		
		public override void SetDescArgs(DescBuilder descBuilder) {
			descBuilder.Set("COST", cost.ToString(CultureInfo.InvariantCulture));
			// The magnitude is passed here too, so the built description matches the display
			// string.
			descBuilder.Amount(Math.Abs(amount));
			base.SetDescArgs(descBuilder);
		}

		public override Resources Cost() {
			return new Resources(ResourceType.ENERGY, cost);
		}
	}
}
