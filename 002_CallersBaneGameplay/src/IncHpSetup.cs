using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// The <c>increment_hp</c> <see cref="Setup"/>.
	/// <para>
	/// Use by adding <c>increment_hp:$unit_filter:$amount</c> to the setups,
	/// either as a <c>$setup</c> in the level configuration or via
	/// <c>--add_setup 'increment_hp:$unit_filter:$amount'</c>.
	/// </para>
	/// </summary>
	public class IncHpSetup : UnitSetup {
		private readonly int amount;

		public IncHpSetup(UnitFilter unitFilter) : this(unitFilter, 1) {
		}

		public IncHpSetup(UnitFilter unitFilter, int amount) : base(unitFilter) {
			this.amount = amount;
		}

		public override List<Effect> OnUnitCreated(Unit unit) {
			// Changes health directly with no buff shown; a negative amount lowers it.
			unit.ModifyHp(amount);
			return new List<Effect>();
		}
	}
}
