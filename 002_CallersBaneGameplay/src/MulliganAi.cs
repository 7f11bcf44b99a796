/*
 * Decides whether to mulligan by comparing a playability score for the current hand with the
 * average score over 10 simulated mulligans on clones. It returns a single Mulligan only when that
 * average is strictly higher.
 */
using System.Collections.Generic;
using static CallersBane.Gameplay.AiUtil;

namespace CallersBane.Gameplay
{
	public class MulliganAi : Ai
	{

		public bool ShouldIterate()
		{
			return false;
		}

		public List<BattleAction> GetActions(Game game)
		{
			if (!game.ActivePlayer.IsMulliganAllowed)
			{
				return new List<BattleAction>();
			}
			double playableNow = PlayableScore(game);
			double playableAvg = 0;
			for (int i = 0; i < 10; i++)
			{
				Game modified = game.CloneForAi();
				// Seeds are GameId × 10 × (i + 1), e.g. id 7 gives 70, 140, …, 700, so the same
				// game always simulates the same draws.
				modified.SimulationRandom.SetSeed(game.GameId * 10L * (i + 1));
				new Mulligan().Handle(modified);
				playableAvg += PlayableScore(modified);
			}
			playableAvg /= 10d;
			return playableAvg > playableNow ? new List<BattleAction>()
        {
            new Mulligan()
        } : new List<BattleAction>();
		}

		private double PlayableScore(Game game)
		{
			Player active = game.ActivePlayer;
			Resources available = active.Available;
			double playable = 0;
			foreach (Card card in active.Hand.GetCards())
			{
				ResourceType rt = card.Color().Value;
				Resources cost = active.Costs().Get(card);
				// Each card adds the player's available amount of its color minus its colored and
				// generic cost, which is negative when the card is unaffordable.
				playable += available.Get(rt) - cost.Get(rt) - cost.Generic;
			}
			return playable;
		}
	}
}
