/*
 * Once the unit's Ac is zero, this free ability needs no target. It strips rules from every
 * player, heals each adjacent unit by 1 and deals 2 SUPERIOR damage to its own unit.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {

	public class BannerOfOrdinance : AbilityRule {

		protected override SelectableTiles SelectableTilesRaw() {
			return new SelectableTiles();
		}

		protected override List<Effect> Eval(DataMap data) {
			// RemoveRules is called at once on each player rather than returned as an effect, so
			// it runs before the heal and damage effects are built.
			foreach (Player p in Game.Players()) {
				p.RemoveRules();
			}
			List<Effect> result = new List<Effect>();
			foreach (Unit u in Tile().Adjacent().UnitFilter()) {
				result.AddRange(u.Heal(Tile(), 1, Unit().Card));
			}
			result.AddRange(Unit().Damage(AttackType.UNDEFINED, DamageType.SUPERIOR, 2, Card()));
			return result;
		}
		
		protected override bool IsAbilityActive() {
			return Unit().Ac() == 0;
		}

		protected override DisplayInfo GetDisplayInfo() {
			return new DisplayInfo("Deal 2 damage", "Remove all Lingering spells and heal adjacent units by 1.");
		}

		public override Resources Cost() {
			return AbilityRule.FREE;
		}
	}
}
