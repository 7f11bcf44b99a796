using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// The <c>piercing</c> <see cref="Setup"/>. Grants
	/// <see cref="AttackForwardRangedPiercing"/>.
	/// <para>
	/// Use by adding <c>piercing:$unit_filter</c> to the setups, either as
	/// a <c>$setup</c> in the level configuration or via
	/// <c>--add_setup 'piercing:$unit_filter'</c>.
	/// </para>
	/// </summary>
	public class PiercingSetup : UnitSetup {
		public PiercingSetup(UnitFilter unitFilter) : base(unitFilter) {
		}

		public override List<Effect> OnUnitCreated(Unit unit) {
			AttackForwardRangedPiercing rule = new AttackForwardRangedPiercing();
			// Skipped when the unit's current attack cannot be overridden by the piercing attack.
			return rule.CanOverride(unit) ? Buff(unit, rule) : new List<Effect>();
		}
	}
}
