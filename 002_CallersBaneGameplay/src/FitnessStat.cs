/*
 * Wraps one Fitness and keeps the running max, min, total and call count of the values it returns
 * across Eval calls.
 */
using System;

namespace CallersBane.Gameplay
{
    public class FitnessStat
    {
        /// <summary>
        /// Sentinels: until the first Eval, GetMax returns double.MinValue and GetMin returns
        /// double.MaxValue.
        /// </summary>
        private double max = double.MinValue;
        private double min = double.MaxValue;
        private double total;
        private int calls;
        private readonly Fitness fitness;

        public FitnessStat(Fitness fitness)
        {
            this.fitness = fitness;
        }

        public void Eval(AiGameState gs)
        {
            double score = fitness.Evaluate(gs);
            max = Math.Max(score, max);
            min = Math.Min(score, min);
            total += score;
            calls++;
        }

        public double GetMax()
        {
            return max;
        }

        public double GetMin()
        {
            return min;
        }

        public double GetTotal()
        {
            return total;
        }

        public double GetAvg()
        {
            // Before any Eval call this is 0 / 0, which gives NaN.
            return total / calls;
        }

        public override string ToString()
        {
            return fitness + " max: " + max + " min: " + min + " avg: " + GetAvg();
        }
    }
}
