using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// The <c>inspire_ap</c> <see cref="Setup"/>.
	/// <para>
	/// Use by adding <c>inspire_ap:$unit_filter:$amount</c> to the
	/// setups, either as a <c>$setup</c> in the level configuration or via
	/// <c>--add_setup 'inspire_ap:$unit_filter:$amount'</c>.
	/// </para>
	/// </summary>
	public class InspireApSetup : UnitSetup {
		private readonly int amount;

		public InspireApSetup(UnitFilter unitFilter)
			: this(unitFilter, 1) {
		}

		public InspireApSetup(UnitFilter unitFilter, int amount)
			: base(unitFilter) {
			this.amount = amount;
		}

		public override List<Effect> OnUnitCreated(Unit unit) {
			InspireAp rule = new InspireAp(amount);
			// Init binds the rule to this unit before it is wrapped as an enchantment.
			rule.Init(unit);
			return Buff(unit, rule);
		}
	}
}
