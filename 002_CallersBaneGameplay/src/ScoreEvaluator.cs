/*
 * Scores a game for one color as the sum of the fitness functions for that side minus the sum of
 * the opponent fitness functions. Snapshot scores the game as it is; Ocillate and
 * OcillateOverwriteGame also step the game forward through end phases and average the scores, the
 * first on a clone and the second on the game passed in, which it changes.
 */
namespace CallersBane.Gameplay
{
    using System;
    using System.Collections.Generic;
    public class ScoreEvaluator
    {
        private readonly int ocillations;
        private readonly AiModules predictAi;
        private readonly List<Fitness> fitnessFunctions = new List<Fitness>();

        public bool IsDevAi;

        private readonly List<Fitness> opponentFitnessFunctions = new List<Fitness>();

        public ScoreEvaluator(int ocillations, AiModules predictAi)
        {
            this.ocillations = ocillations;
            this.predictAi = predictAi;
        }

        public void AddFitness(Fitness ff)
        {
            fitnessFunctions.Add(ff);
        }

        public void AddOpponentFitness(Fitness ff)
        {
            opponentFitnessFunctions.Add(ff);
        }

        public double Ocillate(Game game, PlayerColor scoreColor)
        {
            return _Ocillate(game.CloneForAi(), scoreColor);
        }

        public double OcillateOverwriteGame(Game game, PlayerColor scoreColor)
        {
            return _Ocillate(game, scoreColor);
        }


        public double Snapshot(Game game, PlayerColor scoreColor)
        {
            return _Evaluate(game, scoreColor, 1);
        }

        public bool HasPredict()
        {
            return predictAi != null;
        }

        private double _Ocillate(Game futureGame, PlayerColor scoreColor)
        {
            futureGame.ResetSimulationSeed();
            // Iteration 0, so the starting state has trust 1.
            double totalScore = _Evaluate(futureGame, scoreColor, 0);
            for (int i = 0; i < ocillations; i++)
            {
                if (!EndPhase.NewMain().Handle(futureGame))
                {
                    throw new InvalidOperationException("Could not simulate AI, game over?");
                }

                // The predict AI, if given, runs once, right after the first end phase.
                if (HasPredict() && i == 0)
                {
                    predictAi.Execute(futureGame);
                }

                // The loop index is passed, so the first stepped state also gets trust 1. Example
                // with 2 ocillations: scores at trust 1, 1 and 0.5 are summed and the sum is
                // divided by 2.
                totalScore += _Evaluate(futureGame, scoreColor, i);
            }

            return totalScore / ocillations;
        }

        private double _Evaluate(Game game, PlayerColor scoreColor, int iteration)
        {
            // True when the active player has scoreColor, so the scored side is picked by color
            // whoever's turn it is.
            bool activeIsWhite = game.ActivePlayer.Board.Color == scoreColor;
            Player playerToWin = activeIsWhite ? game.ActivePlayer : game.PassivePlayer;
            Player opponent = activeIsWhite ? game.PassivePlayer : game.ActivePlayer;
            List<Unit> ownUnits = playerToWin.Units();
            List<Unit> oppUnits = opponent.Units();
            // Trust falls linearly as 1 - iteration/ocillations, floored at 0; with 4 ocillations,
            // iteration 1 gives 0.75.
            double trust = 1.0 - Math.Min(1, iteration / (double)ocillations);
            var gameState = new AiGameState(game, trust, playerToWin, opponent, ownUnits, oppUnits);
            // Mirror state so the opponent fitness functions see the opponent as their Player.
            var opponentGameState = new AiGameState(game, trust, opponent, playerToWin, oppUnits, ownUnits);

            return Evaluate(gameState, opponentGameState);
        }

        private double Evaluate(AiGameState gameState, AiGameState opponentGameState)
        {
            double score = 0;
            foreach (Fitness ff in fitnessFunctions)
            {
                double diff = ff.Evaluate(gameState);
                score += diff;
            }

            foreach (Fitness ff in opponentFitnessFunctions)
            {
                double diff = ff.Evaluate(opponentGameState);
                // Example: own terms summing 12 and opponent terms summing 5 give 7.
                score -= diff;
            }

            return score;
        }
    }
}
