/*
 * Picks a set of cards to play this turn. Up to 8 playable cards are split into groups, and each
 * group is played out on its own clone. A card is added only if its best evaluation beats the
 * score already reached in that group. The group whose final position scores highest, and strictly
 * above the starting score, is returned. If no group improves on the start, the result is empty.
 */
using System;
using System.Collections.Generic;
using static CallersBane.Gameplay.AiUtil;

namespace CallersBane.Gameplay
{
	public class PlayCardAi : Ai
	{
		private static readonly Group grouper = new Group();
		private readonly ScoreEvaluator scoreEvaluator;
		private readonly CardEvaluator cardEvaluator;

		public PlayCardAi(ScoreEvaluator scoreEvaluator)
		{
			this.scoreEvaluator = scoreEvaluator;
			cardEvaluator = new CardEvaluator(scoreEvaluator);
		}

		public bool ShouldIterate()
		{
			return true;
		}

		public List<BattleAction> GetActions(Game game)
		{
			double currentScore;
			Player active = game.ActivePlayer;
			List<Card> cards = AiUtil.GetPlayableCards(active, 8);
			AiLog.FineCards("Playable before grouping: ", cards);
			// avoid making more groups than cards:
			int maximumAmountOfCardsInGroup = cards.Count > 4 ? 2 : 3;
			List<List<Card>> groups = grouper.GroupCards(cards, active.Available
				, active.Costs(), maximumAmountOfCardsInGroup);
			PlayerColor scoreColor = active.Board.Color;
			// A tutorial player starts from double.MinValue, so the first group that plays a card
			// with a finite score is accepted even if it does not improve the position.
			currentScore = IsTutorialPlayer(active) ? double.MinValue : scoreEvaluator.Ocillate(game, scoreColor);
			double bestScore = currentScore;
			List<BattleAction> bestPlayActions = new List<BattleAction>();
			foreach (List<Card> group in groups)
			{
				List<BattleAction> playActions = new List<BattleAction>();
				double currentCardScore = currentScore;
				Game modified = game.CloneForAi();
				foreach (Card card in group)
				{
					CardEval evaluated = cardEvaluator.GetBestCardEval(card, modified, scoreColor);
					if (evaluated == null || (evaluated.Score <= currentCardScore))
					{
						continue;
					}
					currentCardScore = evaluated.Score;
					PlayCard playCard = evaluated.NewPlayCard();
					playCard.Handle(modified);
					playActions.Add(playCard);
				}
				double score = scoreEvaluator.OcillateOverwriteGame(modified, scoreColor);
				if (score > bestScore)
				{
					bestPlayActions = playActions;
					bestScore = score;
				}
			}
			return bestPlayActions;
		}

		private static bool IsTutorialPlayer(Player player)
		{
			// Matches on the simple class name anywhere in the type's base chain, so subclasses of
			// a class named TutorialPlayer also count.
			for (Type klass = player.GetType(); klass != null; klass = klass.BaseType)
				if (klass.Name == "TutorialPlayer")
					return true;
			return false;
		}
	}
}
