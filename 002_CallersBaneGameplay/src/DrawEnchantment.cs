/*
 * A free ability used at Ac zero. It draws the player's next enchantment, resets the unit's Ac and
 * deals 1 SUPERIOR damage to the unit itself.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {

	public class DrawEnchantment : AbilityRule {

		protected override SelectableTiles SelectableTilesRaw() {
			return new SelectableTiles();
		}

		protected override List<Effect> Eval(DataMap data) {
			// The draw happens at once through CardUtil; only the reset and damage effects go into
			// the returned list.
			CardUtil.DrawNextEnchantment(Player());
			List<Effect> result = new List<Effect>();
			result.AddRange(Unit().ResetAc());
			result.AddRange(Unit().Damage(AttackType.UNDEFINED, DamageType.SUPERIOR, 1, Card()));
			return result;
		}

		protected override bool IsAbilityActive() {
			return Unit().Ac() == 0;
		}

		protected override DisplayInfo GetDisplayInfo() {
			return new DisplayInfo("Draw Enchantment", "Draw an Enchantment scroll. Take 1 damage.");
		}

		public override Resources Cost() {
			return AbilityRule.FREE;
		}
	}
}
