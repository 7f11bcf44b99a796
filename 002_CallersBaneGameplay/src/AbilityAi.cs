/*
 * Builds a greedy sequence of non-move ability activations for the active player by trying each
 * one on cloned games and keeping only those that raise the score. GetActions makes up to 10
 * passes over the units of a working clone. For each usable ability, CreateBestAction tries a
 * plain activation or every selectable tile on a further clone, and passes the winning score back
 * through the actionScore field. Each accepted action is applied to the working clone, so later
 * choices see its effects.
 */
using System.Collections.Generic;
using static CallersBane.Gameplay.AiUtil;

namespace CallersBane.Gameplay
{

	public class AbilityAi : Ai
	{
		private readonly ScoreEvaluator scoreEval;
		// Score of the last action computed.
		// Must be sent from the computing function to the caller for proper score evaluation.
		private double actionScore;

		public AbilityAi(ScoreEvaluator scoreEval)
		{
			this.scoreEval = scoreEval;
		}

		public bool ShouldIterate()
		{
			return false;
		}

		public List<BattleAction> GetActions(Game game)
		{
			Game modified = game.CloneForAi();
			PlayerColor scoreColor = game.ActivePlayer.Board.Color;
			List<BattleAction> actions = new List<BattleAction>();
			// double.MaxValue means the baseline has not been scored yet. The baseline is computed
			// only once some ability passes the affordability checks, so a player with nothing to
			// use never triggers an Ocillate call.
			double currentScore = double.MaxValue;
			int iterateCount = 0;
			// Runs at most 10 passes and stops early after any pass that adds no action.
			while (iterateCount++ < 10)
			{
				Player active = modified.ActivePlayer;
				List<Unit> units = active.Units();
				bool foundAction = false;
				foreach (Unit unit in units)
				{
					if (unit.IsRemoved())
					{
						continue;
					}
					foreach (AbilityRule ability in unit.AbilityRules())
					{
						if (ability is Move)
						{
							continue;
						}
						if (!ability.IsActive() || !active.Available.CanAfford(ability.Cost()))
						{
							// Cannot or should not use this ability.
							continue;
						}
						if (currentScore == double.MaxValue)
						{
							currentScore = scoreEval.Ocillate(modified, scoreColor);
						}
						BattleAction bestAction = CreateBestAction(modified, scoreColor, ability, unit,
							currentScore);
						if (bestAction == null)
						{
							continue;
						}
						// CreateBestAction left the winning score in actionScore, and it becomes
						// the bar that every later ability must beat.
						currentScore = actionScore;
						bestAction.Handle(modified);
						actions.Add(bestAction);
						foundAction = true;
					}
				}
				if (!foundAction)
				{
					break;
				}
			}
			return actions;
		}

		private BattleAction CreateBestAction(Game game, PlayerColor scoreColor, AbilityRule
			 ability, Unit unit, double baseScore)
		{
			SelectableTiles selectable = ability.GetSelectableTiles();
			if (selectable.HasNoSelectable())
			{
				ActivateAbility action = new ActivateAbility(ability, unit);
				Game modified = game.CloneForAi();
				action.Handle(modified);
				actionScore = scoreEval.OcillateOverwriteGame(modified, scoreColor);
				// Uses <= so an untargeted activation that only matches the current score is
				// dropped; e.g. base 120 and result 120 returns null.
				if (actionScore <= baseScore)
				{
					return null;
				}
				return action;
			}
			ActivateAbility bestAction = null;
			double currentScore = baseScore;
			foreach (Tile selection in selectable.Tiles1())
			{
				ActivateAbility action = new ActivateAbility(ability, unit, selection);
				Game modified = game.CloneForAi();
				action.Handle(modified);
				double actionScore = scoreEval.OcillateOverwriteGame(modified, scoreColor);
				// Compares against the running best, so among tiles the first strictly highest
				// wins, and any tile must still beat baseScore.
				if (actionScore > currentScore)
				{
					currentScore = actionScore;
					bestAction = action;
					this.actionScore = actionScore;
				}
			}
			return bestAction;
		}
	}
}
