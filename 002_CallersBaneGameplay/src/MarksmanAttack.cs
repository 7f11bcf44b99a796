/*
 * A free ability used at Ac zero. It deals 3 PHYSICAL damage to a creature picked from the shared
 * creature selector, then resets this unit's Ac.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {

	public class MarksmanAttack : AbilityRule {

		private const int DAMAGE_AMOUNT = 3;
		
		protected override SelectableTiles SelectableTilesRaw() {
			return AllCreaturesSel();
		}

		protected override List<Effect> Eval(DataMap data) {
			// Passing Unit() first names this unit as the damage source, unlike the self-damage
			// calls in other abilities, which pass none.
			List<Effect> result = data.Tile1(Game).Unit.Damage(Unit(), AttackType.UNDEFINED, DamageType.PHYSICAL, DAMAGE_AMOUNT, Unit().Card);
			result.AddRange(Unit().ResetAc());
			return result;
		}
		
		protected override bool IsAbilityActive() {
			return Unit().Ac() == 0;
		}

		protected override DisplayInfo GetDisplayInfo() {
			return new DisplayInfo("Marksman Attack", "Deal " + DAMAGE_AMOUNT + " damage to selected creature.");
		}

		public override Resources Cost() {
			return AbilityRule.FREE;
		}
	}
}
