/*
 * Builds the AiModules chain for a difficulty. Easy and tutorial use a 2-iteration evaluator and
 * medium uses 4. Every other difficulty uses 10 iterations with a prediction chain, and every
 * evaluator gets the same fitness set. Hard can switch to experimental chains, depending on
 * AiVars.UseExperimentalAi.
 */
using CallersBane.Gameplay;
using static CallersBane.Gameplay.AiDifficulty;
using static CallersBane.Gameplay.AiUtil;

namespace CallersBane.Gameplay;

public class DefaultAiFactory
{
    /// <summary>
    /// One shared instance is registered on both the own side and the opponent side of every
    /// evaluator built here.
    /// </summary>
    public static readonly UnitFitness UnitFitness = new UnitFitness(3000.0);

    public AiModules Create(AiDifficulty difficulty)
    {
        // None (the passive AI) gets no modules, so it only ends its turn.
        if (difficulty == NONE)
        {
            return new AiModules();
        }

        ScoreEvaluator scoreEval = (difficulty == EASY || difficulty == TUTORIAL) ? new ScoreEvaluator(2, null) : ((difficulty == MEDIUM) ? new ScoreEvaluator(4, null) : new ScoreEvaluator(10, CreatePredictionModules(10)));
        AddFitnessFunctions(scoreEval);
        return _CreateModules(scoreEval, difficulty);
    }

    public static void AddFitnessFunctions(ScoreEvaluator scoreEval)
    {
        // The two sides differ: UnitPositionFitness is on the own side only, and idols weigh 15
        // for self but 10 for the opponent.
        scoreEval.AddFitness(UnitFitness);
        scoreEval.AddFitness(new UnitPositionFitness());
        scoreEval.AddFitness(new IdolFitness(15.0));
        scoreEval.AddFitness(new WinFitness(100000.0));
        scoreEval.AddFitness(new HandFitness(3000.0));
        scoreEval.AddFitness(new LibraryFitness(1.0));
        scoreEval.AddFitness(new ResourceFitness(3000.0));
        scoreEval.AddFitness(new UnitRuleFitness(3000.0));
        scoreEval.AddOpponentFitness(UnitFitness);
        scoreEval.AddOpponentFitness(new IdolFitness(10.0));
        scoreEval.AddOpponentFitness(new WinFitness(100000.0));
        scoreEval.AddOpponentFitness(new HandFitness(3000.0));
        scoreEval.AddOpponentFitness(new LibraryFitness(1.0));
        scoreEval.AddOpponentFitness(new ResourceFitness(3000.0));
        scoreEval.AddOpponentFitness(new UnitRuleFitness(3000.0));
    }

    public static AiModules CreatePredictionModules(int iterations)
    {
        // Builds a move-then-ability chain with its own evaluator. It is passed to the
        // 10-iteration evaluator in Create.
        var scoreEval = new ScoreEvaluator(iterations, null);
        AddFitnessFunctions(scoreEval);
        AbilityAi ability = new AbilityAi(scoreEval);
        MovementAi move = new MovementAi(scoreEval, 1.0);
        // Flag 4 also puts this prediction move module into fast mode.
        if (AiVars.UseExperimentalAi() == 4)
        {
            move.SetFast();
        }

        // endTurn false keeps this chain from ending the turn when it runs.
        return new AiModules(endTurn: false).Add(move).Add(ability);
    }

    private static AiModules _CreateModules(ScoreEvaluator scoreEval, AiDifficulty difficulty)
    {
        // Only HARD with a non-zero experimental flag leaves the standard chain.
        if (difficulty == HARD && AiVars.UseExperimentalAi() != 0)
        {
            return _CreateExperimentalModules(scoreEval, difficulty);
        }

        MulliganAi mulligan = new MulliganAi();
        SacrificeAi sacrifice = new SacrificeAi(scoreEval, GetSacrificeProbability(difficulty));
        PlayCardAi play = new PlayCardAi(scoreEval);
        AbilityAi ability = new AbilityAi(scoreEval);
        MovementAi move = new MovementAi(scoreEval, GetMovementProbability(difficulty));
        // Standard order is mulligan, move, sacrifice, ability, play, and then the same MovementAi
        // instance runs a second time after abilities and plays.
        return new AiModules().Add(mulligan).Add(move).Add(sacrifice)
            .Add(ability)
            .Add(play)
            .Add(move);
    }

    private static AiModules _CreateExperimentalModules(ScoreEvaluator scoreEval, AiDifficulty difficulty)
    {
        // Flag 5 uses the planner. Flag 1 runs a single BFS over play, move and ability. Flag 2
        // runs a BFS for play and ability between heuristic moves. Flags 3 and 4 run a BFS for
        // both moves and plays.
        if (AiVars.UseExperimentalAi() == 5)
        {
            var planner = CallersBane.Gameplay.Planning.PlannerFactory.CreatePlanner(null, null);
            return CallersBane.Gameplay.Planning.PlannerFactory.CreateModules(planner);
        }
        if (AiVars.UseExperimentalAi() == 1)
        {
            return new AiModules().Add(new MulliganAi()).Add(new SacrificeAi(scoreEval, GetSacrificeProbability(difficulty))).Add(new SearchAiBFS(scoreEval, SearchSpace.movePlayAbilitySpace));
        }

        if (AiVars.UseExperimentalAi() == 2)
        {
            MulliganAi mulligan = new MulliganAi();
            SacrificeAi sacrifice = new SacrificeAi(scoreEval, GetSacrificeProbability(difficulty));
            SearchAiBFS play = new SearchAiBFS(scoreEval, SearchSpace.playAbilitySpace);
            MovementAi move = new MovementAi(scoreEval, GetMovementProbability(difficulty));
            return new AiModules().Add(mulligan).Add(move).Add(sacrifice)
                .Add(play)
                .Add(move);
        }

        if (AiVars.UseExperimentalAi() == 3 || AiVars.UseExperimentalAi() == 4)
        {
            MulliganAi mulligan2 = new MulliganAi();
            SacrificeAi sacrifice2 = new SacrificeAi(scoreEval, GetSacrificeProbability(difficulty));
            SearchAiBFS play2 = new SearchAiBFS(scoreEval, SearchSpace.playAbilitySpace);
            SearchAiBFS move2 = new SearchAiBFS(scoreEval, SearchSpace.moveSpace);
            return new AiModules().Add(mulligan2).Add(move2).Add(sacrifice2)
                .Add(play2)
                .Add(move2);
        }

        return null;
    }
}
