using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// The <c>modify_base_cd</c> <see cref="Setup"/>.
	/// <para>
	/// Use by adding <c>modify_base_cd:$unit_filter:$amount</c> to the setups, either as
	/// a <c>$setup</c> in the level configuration or via
	/// <c>--add_setup 'modify_base_cd:$unit_filter:$amount'</c>.
	/// </para>
	/// </summary>
	public class ModBaseCdSetup : UnitSetup {
		private readonly int amount;

		public ModBaseCdSetup(UnitFilter unitFilter, int amount)
			: base(unitFilter) {
			this.amount = amount;
		}

		public override List<Effect> OnUnitCreated(Unit unit) {
			// Changes the base value, then resets the current one so the new base takes effect at
			// once.
			unit.ModifyBaseAc(amount);
			unit.ResetAc();
			// The info buff's effects are discarded; this method always returns an empty list.
			InfoBuff(unit, "Base ${CD} " + unit.BaseAc(), "");
			return new List<Effect>();
		}
	}
}
