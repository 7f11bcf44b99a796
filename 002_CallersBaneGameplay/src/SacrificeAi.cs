/*
 * Chooses one card from hand to sacrifice on each call, and whether to take cards or a resource
 * for it. GetActions may first skip at random through Skip. GetWorstCard then scores each card on
 * a clone with ample resources, adding a penalty when the card cannot be afforded. Sacrifice
 * decides the reward from hand size, wild eligibility and per-resource maxima that CardInfos
 * derives from the deck; CardInfos is built on the first call and cached.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class SacrificeAi : Ai
	{
		private readonly ScoreEvaluator scoreEvaluator;
		private readonly CardEvaluator cardEvaluator;
		private readonly double probability;
		private CardInfos cardInfos;
		/// <summary>
		/// Counts skipped turns; a passing roll leaves it unchanged.
		/// </summary>
		private int skips;

		public SacrificeAi(ScoreEvaluator scoreEvaluator, double probability)
		{
			this.scoreEvaluator = scoreEvaluator;
			cardEvaluator = new CardEvaluator(scoreEvaluator);
			this.probability = probability;
		}

		public bool ShouldIterate()
		{
			return false;
		}

		public List<BattleAction> GetActions(Game game)
		{
			Player active = game.ActivePlayer;
			List<Card> cards = active.Hand.GetCards();
			if(cards.Count == 0 || Skip(active.Available))
			{
				return new List<BattleAction>();
			}
			if(cardInfos == null)
			{
				cardInfos = new CardInfos(active.Deck.GetCards());
			}
			Card worst = GetWorstCard(game, active, cards);
			return Sacrifice(active, cards, worst);
		}

		private bool Skip(Resources available)
		{
			// Skipping requires some available resource and a failed roll. Skips 0, 1 and 2 each
			// skip, and at 3 the counter resets and the turn proceeds, so at most three
			// failed-roll skips happen in a row.
			if (probability < 1 && available.Total() > 0 && RandomUtil.Rnd() > probability)
			{
				if (skips <= 2)
				{
					skips++;
					return true;
				}
				else
				{
					skips = 0;
				}
			}
			return false;
		}

		private Card GetWorstCard(Game game, Player player, List<Card> cards)
		{
			PlayerColor scoreColor = player.Board.Color;
			Resources available = player.Available;
			scoreEvaluator.Ocillate(game, scoreColor);
			Game modified = game.CloneForAi();
			// All four resources are set to 50 on the clone, so the evaluation reflects card
			// strength rather than current affordability.
			modified.ActivePlayer.Available.Set(50, 50, 50, 50);
			Card worst = null;
			double worstScore = double.MaxValue;
			foreach (Card card in cards)
			{
				ResourceType rt = card.Color().Value;
				Resources cost = player.Costs().Get(card);
				// E.g. 2 of the color available, colored cost 3, total available 5, total cost 4:
				// min(−1, 1) + 1 = 0, giving no penalty. A shortfall of 2 in the color gives −1,
				// or −30 after the ×30 below.
				int shortAmnt = Math.Min(available.Get(rt) - cost.Get(rt), available.Total() - 
					cost.Total()) + 1;
				CardEval cardEval = cardEvaluator.GetBestCardEval(card, modified, scoreColor);
				/*
				 * Immediate cards have no score so its... gamble? Attempt to sacrifice it 
				 * if you have enough resource for it. If you can't afford it, basically
				 * the score is reverted to low plus shortAmnt as penalty. shortAmnt
				 * adds progressively into worse score as player can't pay.
				 * This means that cards that you can't afford yet have priority in
				 * sacrifice because AI wants to afford it next turn so it will hold
				 * to that Resource type.
				 */
				double score = cardEval == null ? int.MinValue : cardEval.Score;
				// Math.Min keeps only penalties: a zero or positive shortAmnt adds nothing. A card
				// without an evaluation starts at int.MinValue.
				score += Math.Min(0, 30 * shortAmnt);
				// Uses >= so among equally bad cards the earliest in hand stays the choice.
				if (score >= worstScore)
				{
					continue;
				}
				worstScore = score;
				worst = card;
			}
			return worst;
		}

		private List<BattleAction> Sacrifice(Player player, List<Card> cards, Card worst)
		{
			Resources available = player.Available;
			// With two or fewer cards in hand, the sacrifice is always for cards.
			if (cards.Count <= 2)
			{
				return ForCards(worst);
			}
			if (CanSacrificeForWild(player))
			{
				return ForResource(worst, ResourceType.SPECIAL);
			}
			// The first type in cardInfos order whose available amount is below the deck's maximum
			// for that type, or whose total available is below that type's maximum total, receives
			// the sacrifice.
			IList<ResourceType> order = cardInfos.GetOrder();
			foreach (ResourceType type in order)
			{
				if (available.Get(type) < cardInfos.GetMax(type) || available.Total() < cardInfos
					.GetMaxTotal(type))
				{
					return ForResource(worst, type);
				}
			}
			// If every type is already covered, a hand of more than 4 cards still sacrifices for
			// the first type in order; otherwise the sacrifice is for cards.
			if (cards.Count > 4)
			{
				return ForResource(worst, order[0]);
			}
			return ForCards(worst);
		}

		private List<BattleAction> ForCards(Card card)
		{
			return new List<
        BattleAction>()
        {
            SacrificeCard.ForCards(card)
            };
		}

		private List<BattleAction> ForResource(Card card, ResourceType rt)
		{
			return new List<BattleAction>()
        {
            SacrificeCard.ForResource(card, rt)
            };
		}

		/// <summary>
		/// Wild needs a deck using more than one type and no "no_wild_sacrifice" setting, and
		/// "limitless_wild" always allows it. Otherwise every deck type's output must reach SPECIAL
		/// output + 1; e.g. a SPECIAL output of 1 requires at least 2 of each type.
		/// </summary>
		private bool CanSacrificeForWild(Player player)
		{
			if (cardInfos.GetOrder().Count <= 1 || player.Game.HasCustomSetting
				("no_wild_sacrifice"))
			{
				return false;
			}
			if (player.Game.HasCustomSetting("limitless_wild"))
			{
				return true;
			}
			int maxOutput = player.Output.Get(ResourceType.SPECIAL) + 1;
			foreach (ResourceType rt in cardInfos.GetOrder())
			{
				if (player.Output.Get(rt) < maxOutput)
				{
					return false;
				}
			}
			return true;
		}
	}
}
