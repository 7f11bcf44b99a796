/*
 * Costs 1 Growth to heal the unit through the Heal overload that takes no amount. It is offered
 * when the unit can still receive healing or carries a poison enchantment.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {

	public class GrowthRegenerateAbility : AbilityRule {

		private static readonly AbilityRule.DisplayInfo info = new AbilityRule.DisplayInfo("Heal", "Heal self to full health for one Growth");
		
		protected override SelectableTiles SelectableTilesRaw() {
			return new SelectableTiles();
		}

		protected override List<Effect> Eval(DataMap data) {
			return Unit().Heal(Tile(), Card());
		}
		
		protected override bool IsAbilityActive() {
			return Unit().ReceivableHeal() > 0 || HasPoison();
		}

		protected override DisplayInfo GetDisplayInfo() {
			return info;
		}

		public override Resources Cost() {
			return new Resources(ResourceType.GROWTH, 1);
		}
		
		/// <summary>
		/// Returns true on the first enchantment implementing IPoisonEnchantment, so a poisoned
		/// unit can use the ability even at full health.
		/// </summary>
		private bool HasPoison() {
			foreach (EnchantmentRule er in Unit().EnchantmentRules()) {
				if (er is IPoisonEnchantment) {
					return true;
				}
			}
			return false;
		}
	}
}
