/*
 * A free ability used at Ac zero. It places a "Ragged Wolf" token, found by name through
 * Game.Cards.ByName and owned by this card's owner, on a chosen empty adjacent tile.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {

	public class SummonWolf : AbilityRule {

		protected override SelectableTiles SelectableTilesRaw() {
			return new SelectableTiles(Tile().Adjacent().FilterEmpty());
		}

		protected override List<Effect> Eval(DataMap data) {
			Tile t = data.Tile1(Game);
			List<Effect> result = new List<Effect>();
			// The unit's Ac is raised by 2 here rather than reset.
			result.AddRange(Unit().ModifyAc(2));
			result.AddRange(UnitUtil.CreateToken(Game, Game.Cards.ByName("Ragged Wolf"), Unit().Card.Owner, t, null));
			return result;
		}
		
		protected override bool IsAbilityActive() {
			return Unit().Ac() == 0;
		}

		protected override DisplayInfo GetDisplayInfo() {
			return new DisplayInfo("Summon Wolf", "Summon a Ragged Wolf.");
		}

		public override Resources Cost() {
			return AbilityRule.FREE;
		}
	}
}
