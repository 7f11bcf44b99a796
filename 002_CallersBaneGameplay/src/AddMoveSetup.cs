using System.Collections.Generic;

namespace CallersBane.Gameplay {
	/// <summary>
	/// The <code>move</code> <see cref="Setup"/>.
	/// <para>
	/// Use by adding <c>move:$unit_filter:$amount</c> to the setups, either as
	/// a <c>$setup</c> in the level configuration or via
	/// <c>--add_setup 'move:$mode:$amount'</c>.
	/// </para>
	/// </summary>
	public class AddMoveSetup : UnitSetup {
		private readonly int moves;

		public AddMoveSetup(UnitFilter unitFilter, int moves)
			: base(unitFilter) {
			this.moves = moves;
		}

		public override List<Effect> OnUnitCreated(Unit unit) {
			// Adds one use per step; zero or negative amounts add nothing but still show the info
			// buff.
			for (int i = 0; i < moves; i++) {
				unit.MoveAbility().IncMaxUsages(1);
			}
			return InfoBuff(unit, unit.MoveAbility());
		}
	}
}
