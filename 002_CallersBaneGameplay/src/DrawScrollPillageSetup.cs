using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// The <c>draw_scroll_pillage</c> <see cref="Setup"/>.
	/// <para>
	/// Use by adding <c>draw_scroll_pillage:$unit_filter</c> to the setups, either as
	/// a <c>$setup</c> in the level configuration or via
	/// <c>--add_setup 'draw_scroll_pillage:$unit_filter'</c>.
	/// </para>
	/// </summary>
	public class DrawScrollPillageSetup : UnitSetup {
		public DrawScrollPillageSetup(UnitFilter unitFilter) : base(unitFilter) {
		}

		public override List<Effect> OnUnitCreated(Unit unit) {
			// Attaches the pillage draw rule, which is bound to this unit at construction.
			return Buff(unit, new DrawScrollPillage(unit));
		}
	}
}
