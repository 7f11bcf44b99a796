using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// The <code>slayer</code> <see cref="Setup"/>.
	/// <para>
	/// Use by adding <c>slayer:$unit_filter</c> to the setups, either as a
	/// <c>$setup</c> in the level configuration or via
	/// <c>--add_setup 'slayer:$unit_filter'</c>.
	/// </para>
	/// </summary>
	public class SlayerSetup : UnitSetup {
		public SlayerSetup(UnitFilter unitFilter) : base(unitFilter) {
		}

		public override List<Effect> OnUnitCreated(Unit unit) {
			// Attaches the slayer rule as a visible setup enchantment on the unit.
			return Buff(unit, new Slayer(unit));
		}
	}
}
