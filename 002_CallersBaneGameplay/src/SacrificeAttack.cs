/*
 * A free ability used at Ac zero. It deals 2 MAGICAL damage to the unit on Tile1, with this unit
 * as the source, and then kills this unit.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {

	public class SacrificeAttack : AbilityRule {

		private const int ENEMY_DAMAGE = 2;
		
		protected override List<Effect> Eval(DataMap data) {
			List<Effect> result = data.Tile1(Game).Unit.Damage(Unit(), AttackType.UNDEFINED, DamageType.MAGICAL, ENEMY_DAMAGE, Unit().Card);
			// The damage effects come first in the returned list, ahead of the kill.
			result.AddRange(Unit().Kill(Unit().Card));
			return result;
		}

		protected override bool IsAbilityActive() {
			return Unit().Ac() == 0;
		}

		protected override DisplayInfo GetDisplayInfo() {
			return new DisplayInfo("Sacrifice Attack", "Sacrifice this unit to deal " + ENEMY_DAMAGE + " damage to target unit.");
		}

		public override Resources Cost() {
			return AbilityRule.FREE;
		}
	}
}
