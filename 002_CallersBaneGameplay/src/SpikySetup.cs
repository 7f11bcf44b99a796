using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// The <code>spiky</code> <see cref="Setup"/>.
	/// <para>
	/// Use by adding <c>spiky:$unit_filter</c> to the setups, either as a
	/// <c>$setup</c> in the level configuration or via
	/// <c>--add_setup 'spiky:$unit_filter'</c>.
	/// </para>
	/// </summary>
	public class SpikySetup : UnitSetup {
		public SpikySetup(UnitFilter unitFilter) : base(unitFilter) {
		}

		public override List<Effect> OnUnitCreated(Unit unit) {
			// Gives spiky with a value of 1 and no amount setting.
			return Buff(unit, new Spiky(unit, 1));
		}
	}
}
