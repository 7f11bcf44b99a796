using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// The <code>haste</code> <see cref="Setup"/>.
	/// <para>
	/// Use by adding <c>haste:$unit_filter</c> to the setups, either as a
	/// <c>$setup</c> in the level configuration or via
	/// <c>--add_setup 'haste:$unit_filter'</c>.
	/// </para>
	/// </summary>
	public class HasteSetup : UnitSetup {
		public HasteSetup(UnitFilter unitFilter)
			: base(unitFilter) {
		}

		public override List<Effect> OnUnitCreated(Unit unit) {
			// Wrapped as an enchantment so the haste rule shows as a buff on the unit.
			return Buff(unit, new Haste(unit));
		}
	}
}
