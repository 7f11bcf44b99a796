using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// The <code>armor_non_combat</code> <see cref="Setup"/>.
	/// <para>
	/// Use by adding <c>armor_non_combat:$unit_filter</c> to the setups, either as
	/// a <c>$setup</c> in the level configuration or via
	/// <c>--add_setup 'armor_non_combat:$unit_filter'</c>.
	/// </para>
	/// </summary>
	public class NonCombatArmorSetup : UnitSetup {
		public NonCombatArmorSetup(UnitFilter unitFilter) : base(unitFilter) {
		}

		public override List<Effect> OnUnitCreated(Unit unit) {
			// Gives one point of resistance.
			return Buff(unit, new Resistance(unit, 1));
		}
	}
}
