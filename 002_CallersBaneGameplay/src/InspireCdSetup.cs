using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// The <c>inspire_cd</c> <see cref="Setup"/>.
	/// <para>
	/// Use by adding <c>inspire_cd:$unit_filter</c> to the setups, either as
	/// a <c>$setup</c> in the level configuration or via
	/// <c>--add_setup 'inspire_cd:$unit_filter'</c>.
	/// </para>
	/// </summary>
	public class InspireCdSetup : UnitSetup {

		public InspireCdSetup(UnitFilter unitFilter)
			: base(unitFilter) {
		}

		public override List<Effect> OnUnitCreated(Unit unit) {
			// Fixed at -1 cooldown per inspire; the setup takes no amount.
			return Buff(unit, new InspireCd(unit, -1));
		}
	}
}
