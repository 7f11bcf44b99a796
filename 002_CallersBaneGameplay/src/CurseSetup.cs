using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// The <c>curse</c> <see cref="Setup"/>.
	/// <para>
	/// Use by adding <c>curse:$unit_filter</c> to the setups, either as a
	/// <c>$setup</c> in the level configuration or via
	/// <c>--add_setup 'curse:$unit_filter'</c>.
	/// </para>
	/// </summary>
	public class CurseSetup : UnitSetup {
		public CurseSetup(UnitFilter unitFilter) : base(unitFilter) {
		}

		public override List<Effect> OnUnitCreated(Unit unit) {
			// Always a curse of 1; the setup takes no amount.
			return Buff(unit, new CurseModifier(unit, 1));
		}
	}
}
