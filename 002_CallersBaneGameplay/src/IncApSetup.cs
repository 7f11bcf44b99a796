using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// The <c>increment_ap</c> <see cref="Setup"/>.
	/// <para>
	/// Use by adding <c>increment_ap:$unit_filter:$amount</c> to
	/// the setups, either as a <c>$setup</c> in the level configuration or via
	/// <c>--add_setup 'increment_ap:$unit_filter:$amount'</c>.
	/// </para>
	/// </summary>
	public class IncApSetup : UnitSetup {
		private readonly int amount;

		public IncApSetup(UnitFilter unitFilter)
			: this(unitFilter, 1) {
		}

		public IncApSetup(UnitFilter unitFilter, int amount)
			: base(unitFilter) {
			this.amount = amount;
		}

		public override List<Effect> OnUnitCreated(Unit unit) {
			// Changes attack directly with no buff shown; a negative amount lowers it.
			unit.ModifyAp(amount);
			return new List<Effect>();
		}
	}
}
