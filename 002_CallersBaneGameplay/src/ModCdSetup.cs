using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// The <c>modify_cd</c> <see cref="Setup"/>.
	/// <para>
	/// Use by adding <c>modify_cd:$unit_filter:$amount</c> to the setups, either as
	/// a <c>$setup</c> in the level configuration or via
	/// <c>--add_setup 'modify_cd:$unit_filter:$amount'</c>.
	/// </para>
	/// </summary>
	public class ModCdSetup : UnitSetup {
		private readonly int amount;

		public ModCdSetup(UnitFilter unitFilter, int amount)
			: base(unitFilter) {
			this.amount = amount;
		}

		public override List<Effect> OnUnitCreated(Unit unit) {
			// Unlike the base variant this changes only the current value, so a reset returns to
			// base.
			return unit.ModifyAc(amount);
		}
	}
}
