using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// The <c>dominion</c> <see cref="Setup"/>.
	/// <para>
	/// Use by adding <c>dominion:$unit_filter</c> to the setups, either as
	/// a <c>$setup</c> in the level configuration or via
	/// <c>--add_setup 'dominion:$unit_filter'</c>.
	/// </para>
	/// </summary>
	public class DominionApSetup : UnitSetup {
		public DominionApSetup(UnitFilter unitFilter) 
			: base(unitFilter) {
		}

		public override List<Effect> OnUnitCreated(Unit unit) {
			// Grants a dominion attack increase of 1 through a setup enchantment, so it shows on
			// the unit.
			return Buff(unit, new DominionIncAp(unit, 1));
		}
	}
}
