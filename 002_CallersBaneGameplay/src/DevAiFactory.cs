/*
 * Assembles the AI module set for a difficulty. Create picks a ScoreEvaluator whose first
 * argument, the one CreatePredictionModules passes as iterations, is 2 for easy and tutorial, 4
 * for medium and 10 otherwise. Only that last case gets prediction modules. The same fitness terms
 * are then registered on the evaluator, which is wrapped in mulligan, sacrifice and breadth-first
 * search modules, added in that order. Prediction modules use a separate evaluator with the same
 * fitness terms, which drives a movement AI and an ability AI.
 */
namespace CallersBane.Gameplay
{
	public class DevAiFactory
	{
		/// <summary>
		/// A single static instance, registered on both the own and the opponent side of every
		/// evaluator built here.
		/// </summary>
		public static readonly UnitFitness UnitFitness = new UnitFitness(3000);

		public AiModules Create(AiDifficulty difficulty)
		{
			ScoreEvaluator scoreEval;
			switch (difficulty)
			{
				case AiDifficulty.EASY:
				case AiDifficulty.TUTORIAL:
					scoreEval = new ScoreEvaluator(2, null);
					break;
				case AiDifficulty.MEDIUM:
					scoreEval = new ScoreEvaluator(4, null);
					break;
				default:
					scoreEval = new ScoreEvaluator(10, CreatePredictionModules(10));
					break;
			}
			scoreEval.IsDevAi = true;
			AddFitnessFunctions(scoreEval);
			return _CreateModules(scoreEval, difficulty);
		}

		public static void AddFitnessFunctions(ScoreEvaluator scoreEval)
		{
			scoreEval.AddFitness(UnitFitness);
			 // The own side adds UnitPositionFitness and weights idols at 15; the opponent list
			 // has no position term and weights idols at 10.
			 scoreEval.AddFitness(new UnitPositionFitness());
			scoreEval.AddFitness(new IdolFitness(15));
			scoreEval.AddFitness(new WinFitness(100000));
			scoreEval.AddFitness(new HandFitness(3000));
			scoreEval.AddFitness(new LibraryFitness(1));
			scoreEval.AddFitness(new ResourceFitness(3000));

//opponent
			scoreEval.AddOpponentFitness(UnitFitness);
			scoreEval.AddOpponentFitness(new IdolFitness(10));
			scoreEval.AddOpponentFitness(new WinFitness(100000));
			scoreEval.AddOpponentFitness(new HandFitness(3000));
			scoreEval.AddOpponentFitness(new LibraryFitness(1));
			scoreEval.AddOpponentFitness(new ResourceFitness(3000));
		}

		public static AiModules CreatePredictionModules(int iterations)
		{
			ScoreEvaluator predictionEval = new ScoreEvaluator(iterations, null);
			predictionEval.IsDevAi=true;
			AddFitnessFunctions(predictionEval);
			// A probability of 1 makes MovementAi consider every unit, never skipping one at
			// random.
			MovementAi movementAi = new MovementAi(predictionEval, 1);
			AbilityAi abilityAi = new AbilityAi(predictionEval);
			AiModules predictionModule = new AiModules(false);
			predictionModule.IsDevAi = true;
			predictionModule.Add(movementAi);
			predictionModule.Add(abilityAi);
			return predictionModule;
		}

		private static AiModules _CreateModules(ScoreEvaluator scoreEval, AiDifficulty difficulty)
		{
			AiModules modules = new AiModules();
			modules.Add(new MulliganAi());
			modules.Add(new SacrificeAi(scoreEval, AiUtil.GetSacrificeProbability(difficulty
				)));
			SearchAiBFS devAi = new SearchAiBFS(scoreEval, SearchSpace.movePlayAbilitySpaceDev
				);
			modules.Add(devAi);
			return modules;
		}
	}
}
