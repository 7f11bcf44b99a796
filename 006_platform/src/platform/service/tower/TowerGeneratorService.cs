/*
 * Runs a background job that keeps at least one unused daily tower per difficulty. Each attempt
 * builds a randomly seeded TowerGenerator and rejects it if invalid. It then plays AI-versus-AI
 * games and counts P1 wins. If the count falls outside the target window, the weaker or stronger
 * side is strengthened, for up to three rounds. An accepted tower's code and description are saved
 * as a TowerDailyEntity.
 */
using System;
using CallersBane.Gameplay;
using java.lang;
using platform.model.entity;
using platform.model.entity.challanges;
using platform.service.server;
using platform.util;
using TowerDailyEntity = platform.model.entity.challanges.TowerDailyEntity;
using TowerLevelEntity = platform.model.entity.challanges.TowerLevelEntity;

namespace platform.service.tower
{
    public class TowerGeneratorService
    {
        private const double MaxIterations = 3;
        private const int GenerateUnused = 1;

        public static void Init()
        {
            new TowerGeneratorServiceThread().Start();
        }

        private class TowerGeneratorServiceThread : JobThread
        {
            /// <summary>
            /// Takes a generator and a number of games and returns the P1 win count. The
            /// parameterless constructor uses WinRatio.
            /// </summary>
            private readonly Func<TowerGenerator, int, int> measure;

            public TowerGeneratorServiceThread() : this(WinRatio)
            {
            }

            public TowerGeneratorServiceThread(Func<TowerGenerator, int, int> measure) : base("tower_generation")
            {
                this.measure = measure;
            }

            public override int Execute(int currentState)
            {
                // The AI difficulty is one step above the tower level. The windows require 12 to
                // 14, 6 to 12 or 1 to 3 P1 wins out of 16 games.
                GenerateFor(TowerLevelEntity.Difficulty.EASY, CallersBane.Gameplay.AiDifficulty.MEDIUM, 16, 12, 14);
                GenerateFor(TowerLevelEntity.Difficulty.MEDIUM, CallersBane.Gameplay.AiDifficulty.HARD, 16, 6, 12);
                GenerateFor(TowerLevelEntity.Difficulty.HARD, CallersBane.Gameplay.AiDifficulty.MASTER, 16, 1, 3);
                return 0;
            }

            private void GenerateFor(TowerLevelEntity.Difficulty difficulty, CallersBane.Gameplay.AiDifficulty aiDifficulty, int iterations, int minWins, int maxWins)
            {
                try
                {
                    // Attempts repeat until an unused tower exists. An exception ends only this
                    // difficulty's loop; it is logged and the remaining difficulties still run.
                    while (TowerDailyEntity.CountUnused(difficulty) < GenerateUnused)
                    {
                        Generate(difficulty, aiDifficulty, iterations, minWins, maxWins);
                    }
                }
                catch (System.Exception ex)
                {
                    LogUtil.game.Info("Error when generating tower level during generation. " + ex.Message);
                }
            }

            private void Generate(TowerLevelEntity.Difficulty difficulty, CallersBane.Gameplay.AiDifficulty aiDifficulty, int iterations, int minWins, int maxWins)
            {
                TowerGenerator tg = new TowerGenerator(battle.util.RandomUtil.Random().NextInt(), aiDifficulty);
                if (Refine(tg, iterations, minWins, maxWins))
                {
                    new TowerDailyEntity(difficulty, tg.GetCode(), tg.GetDescription()).Save();
                    platform.model.entity.Dao.SafeCloseEntityManager();
                }
            }

            private bool Refine(TowerGenerator tg, int iterations, int minWins, int maxWins)
            {
                // Strengthening can break a tower, so validity is checked before the first
                // measurement and again after each change.
                if (!tg.IsValid()) return false;

                for (int i = 0; i < MaxIterations; i++)
                {
                    int wins = measure(tg, iterations);
                    if (wins >= minWins && wins <= maxWins) return true;

                    battle.Game game = tg.CreateGame(false);
                    // Too few P1 wins strengthens P1's generator, and too many strengthens P2's.
                    // For EASY, 10 wins strengthens generator1, and 15 strengthens generator2.
                    if (wins < minWins)
                    {
                        tg.GetGenerator1().Strengthen(game);
                    }
                    else
                    {
                        tg.GetGenerator2().Strengthen(game);
                    }

                    if (!tg.IsValid()) return false;
                }

                // After the third strengthening the loop ends without measuring again, so that
                // change is never accepted.
                return false;
            }

            private static int WinRatio(TowerGenerator tg, int iterations)
            {
                try
                {
                    int wins = 0;
                    for (int i = 0; i < iterations; i++)
                    {
                        // The entity manager is closed around each game creation, and again in the
                        // finally block even if a game throws.
                        Dao.SafeCloseEntityManager();
                        battle.Game game = tg.CreateGame(true);
                        Dao.SafeCloseEntityManager();

                        // A game counts as a win when its winner's core is the setup pipe's P1
                        // player.
                        if (game.Winner().Core == game.SetupPipe().GetPlayer(Target.P1)) wins++;
                    }
                    return wins;
                }
                finally
                {
                    Dao.SafeCloseEntityManager();
                }
            }
        }
    }
}
