using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// The <c>armor</c> <see cref="Setup"/>.
	/// <para>
	/// Use by adding <c>armor:$unit_filter</c> to the setups, either as a
	/// <c>$setup</c> in the level configuration or via
	/// <c>--add_setup 'armor:$unit_filter'</c>.
	/// </para>
	/// </summary>
	public class ArmorSetup : UnitSetup {
		public ArmorSetup(UnitFilter unitFilter)
			: base(unitFilter) {
		}

		public override List<Effect> OnUnitCreated(Unit unit) {
			// Always grants exactly one armor; the setup takes no amount.
			return Buff(unit, new ArmorModifier(unit, 1));
		}
	}
}
