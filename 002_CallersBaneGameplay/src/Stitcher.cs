/*
 * A free ability used at Ac zero that takes two tiles from the player's own creatures. The first
 * creature is killed, the second gets a private enchantment adding 2 Attack and 2 Health, and the
 * caster's Ac is reset.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {

	public class Stitcher : AbilityRule {
		
		protected override SelectableTiles SelectableTilesRaw() {
			TileSet tileSet = Player().UnitFilter().Creatures().Tiles();
			return new SelectableTiles(tileSet, tileSet);
		}

		protected override List<Effect> Eval(DataMap data) {
			// Tile1 is the sacrificed creature and Tile2 the recipient; the kill effects lead the
			// list.
			List<Effect> result = data.Tile1(Game).Unit.Kill(Unit().Card);
			Unit target = data.Tile2(Game).Unit;
			result.AddRange(Unit().ResetAc());
			result.AddRange(EnchantmentRule.EnchantUnit(new StitcherEnchantment(), target, Card()));
			return result;
		}
		
		protected override bool IsAbilityActive() {
			return Unit().Ac() == 0;
		}

		protected override DisplayInfo GetDisplayInfo() {
			return new DisplayInfo("Stitch", "Sacrifice target creature to increase another target creature's Attack and Health by 2.");
		}

		public override Resources Cost() {
			return AbilityRule.FREE;
		}
		
		private class StitcherEnchantment : EnchantmentRule {
			
			private const int AP_HP_INC = 2;
			
			/// <summary>
			/// Stays null until Enchant runs, which builds it only after the Hp and Ap increases
			/// are added.
			/// </summary>
			private EnchantmentInfo enchantmentInfo;
			
			protected override List<Effect> Enchant(Unit unit) {
				Add(new IncHp(unit, AP_HP_INC));
				Add(new IncAp(unit, AP_HP_INC));
				enchantmentInfo = EnchantmentUtil.BuildSelfInfo(this);
				return new List<Effect>();
			}

			public override EnchantmentInfo GetEnchantmentInfo() {
				return enchantmentInfo;
			}
		}
	}
}
