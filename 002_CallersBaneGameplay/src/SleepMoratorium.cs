/*
 * Registers a Sift for the caster that takes 3 cards from the graveyard at random. One picked card
 * goes to hand, and the rest go back to the graveyard at random.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class SleepMoratorium : UntargetedSpell
	{
        protected override List<Effect> Eval()
		{
			SiftRule.AddRuleToGame(new SleepMoratoriumSift(Player()));
			return new List<Effect>();
		}

		private class SleepMoratoriumSift : Sift
		{
			public SleepMoratoriumSift(Player player) : base(player, 3, new FromGraveyardRandomly(), new ToHand(), new ToGraveyardRandomly())
			{
			}

			protected override List<Effect> OnPicked(Card picked, List<Card> discarded)
			{
				// Grants decay equal to the picked card's total cost for the caster; e.g. a card
				// costing 4 gives 4 decay.
				Player().Available.Inc(ResourceType.DECAY, Player().Costs().Get(picked).Total());
				return new List<Effect>();
			}
		}
	}
}
