/*
 * An ability costing 2 Energy, usable only with an empty hand. It registers a Sift over the next 2
 * Gravelock-subtype library cards, with ToHand and ToLibraryRandomly as destinations.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {

	public class SnarglOmelette : AbilityRule {

		internal readonly CardUtil.ICardPredicate predicate = CardUtil.SubTypePredicate(SubType.Gravelock);
		
		protected override SelectableTiles SelectableTilesRaw() {
			return NoSel();
		}

		protected override bool IsAbilityActive() {
			return Player().Hand.Count == 0;
		}

		protected override List<Effect> Eval(DataMap data) {
			// The Sift is added to the game as a rule rather than returned, so the effect list is
			// empty.
			SiftRule.AddRuleToGame(new Sift(Player(), 2, new FromLibraryWithPredicate(predicate), new ToHand(), new ToLibraryRandomly()));
			return new List<Effect>();
		}
		
		protected override DisplayInfo GetDisplayInfo() {
			return new DisplayInfo("Pay 2 Energy", "Look at the next 2 Gravelocks in your library, and draw 1 of them.");
		}

		public override Resources Cost() {
			return new Resources(ResourceType.ENERGY, 2);
		}
	}
}
