/*
 * Deals 1 ranged magical damage to each unit the filter admits when it is created, exactly as
 * DamageUnitSetup does.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// DEPRECATED: use <see cref="DamageUnitSetup"/>.
	/// </summary>
	public class DamageCreatureSetup : UnitSetup {
		public DamageCreatureSetup(UnitFilter unitFilter) : base(unitFilter) {
		}

		public override List<Effect> OnUnitCreated(Unit unit) {
			return unit.Damage(unit, AttackType.RANGED, DamageType.MAGICAL, 1, unit.Card);
		}
	}
}
