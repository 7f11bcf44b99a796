using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// The <c>relentless</c> <see cref="Setup"/>. Grants
	/// <see cref="AttackForwardContinuous"/>.
	/// <para>
	/// Use by adding <c>relentless:$unit_filter</c> to the setups, either as
	/// a <c>$setup</c> in the level configuration or via
	/// <c>--add_setup 'relentless:$unit_filter'</c>.
	/// </para>
	/// </summary>
	public class RelentlessSetup : UnitSetup {
		public RelentlessSetup(UnitFilter unitFilter) : base(unitFilter) {
		}

		public override List<Effect> OnUnitCreated(Unit unit) {
			AttackForwardContinuous rule = new AttackForwardContinuous();
			// Skipped when the unit's current attack cannot be overridden by the continuous
			// attack.
			return rule.CanOverride(unit) ? Buff(unit, rule) : new List<Effect>();
		}
	}
}
