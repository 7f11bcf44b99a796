using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// The <c>damage_unit</c> <see cref="Setup"/>. Old name was
	/// <c>damage_creature</c>.
	/// <para>
	/// Use by adding <c>damage_unit:$unit_filter</c> to the setups, either as a
	/// <c>$setup</c> in the level configuration or via
	/// <c>--add_setup 'damage_unit:$unit_filter'</c>.
	/// </para>
	/// </summary>
	public class DamageUnitSetup : UnitSetup {
		public DamageUnitSetup(UnitFilter unitFilter) : base(unitFilter) {
		}

		public override List<Effect> OnUnitCreated(Unit unit) {
			// Deals 1 magical ranged damage with the unit as its own source and its own card as
			// the cause.
			return unit.Damage(unit, AttackType.RANGED, DamageType.MAGICAL, 1, unit.Card);
		}
	}
}
