using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// The <code>nonliving</code> <see cref="Setup"/>.
	/// <para>
	/// Use by adding <c>nonliving:$unit_filter</c> to the setups, either as
	/// a <c>$setup</c> in the level configuration or via
	/// <c>--add_setup 'nonliving:$unit_filter'</c>.
	/// </para>
	/// </summary>
	public class PoisonImmunitySetup : UnitSetup {
		public PoisonImmunitySetup(UnitFilter unitFilter) : base(unitFilter) {
		}

		public override List<Effect> OnUnitCreated(Unit unit) {
			// Attaches poison immunity as a visible setup enchantment on the unit.
			return Buff(unit, new PoisonImmunity(unit));
		}
	}
}
