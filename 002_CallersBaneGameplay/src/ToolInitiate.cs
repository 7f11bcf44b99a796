/*
 * A free ability used at Ac zero. It targets any structure in the game that passes AcEnabled,
 * raises that structure's Ap by 1 and raises this unit's Ac by 1.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {

	public class ToolInitiate : AbilityRule {

		protected override SelectableTiles SelectableTilesRaw() {
			return new SelectableTiles(Game.UnitFilter().Structures().AcEnabled().Tiles());
		}

		protected override List<Effect> Eval(DataMap data) {
			Tile target = data.Tile1(Game);
			// Only the ModifyAc effects are returned; the result of ModifyAp is not kept.
			target.Unit.ModifyAp(1);
			return Unit().ModifyAc(1);
		}
		
		protected override bool IsAbilityActive() {
			return Unit().Ac() == 0;
		}

		public override Resources Cost() {
			return AbilityRule.FREE;
		}

		protected override DisplayInfo GetDisplayInfo() {
			return new DisplayInfo("Increase Attack", "Increase target structure's Attack by 1.");
		}
	}
}
