/*
 * Shared helpers for the AI: a one-off score of a game with the default fitness functions, picking
 * affordable cards up to a limit, rounding and padding for log output, mapping between robot names
 * and difficulty levels with their move and sacrifice probabilities, a stable merge sort, and a
 * double-to-bits conversion that folds all NaNs together.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public static class AiUtil
    {
        public static double GetDummyScoreForGame(Game game)
        {
            // Scores from the perspective of White's board color.
            return GetDummyScoreForGame(game, game.White.Board.Color);
        }

        public static double GetDummyScoreForGame(Game game, PlayerColor scoreColor)
        {
            // Zero ocillations and no predict AI; Snapshot passes iteration 1, so trust is 1 -
            // min(1, 1/0.0) = 0 here.
            var ss = new ScoreEvaluator(0, null);
            DefaultAiFactory.AddFitnessFunctions(ss);
            return ss.Snapshot(game, scoreColor);
        }

        public static List<Card> GetPlayableCards(Player player, int maxHandSize)
        {
            var list = new List<Card>();
            foreach (Card c in player.Hand.GetCards())
            {
                if (player.CanAfford(c))
                {
                    list.Add(c);
                }
            }

            // When more cards are affordable than allowed, a random subset of maxHandSize cards is
            // kept after shuffling; a negative maxHandSize makes GetRange throw.
            if (list.Count > maxHandSize)
            {
                RandomUtil.Shuffle(list);
                list = list.GetRange(0, maxHandSize);
            }

            return list;
        }

        public static double RoundDecimal(double num, int precision)
        {
            double pow = Math.Pow(10, precision);
            // Rounds half up: 1.23456 at precision 4 gives floor(12345.6 + 0.5) / 10000 = 1.2346;
            // negative halves also go up, so -1.5 at precision 0 gives -1.
            return (long)Math.Floor(pow * num + 0.5) / pow;
        }

        public static string SpaceTo(string report, int to)
        {
            // Pads on the right to width to: "abc" to 5 gives "abc  ", and a longer string comes
            // back unchanged.
            int spaces = to - report.Length;
            if (spaces > 0)
            {
                return report + new string(' ', spaces);
            }

            return report;
        }

        public static AiDifficulty GetRobotDifficulty(string robotNameOrDifficulty)
        {
            // Checks run in this order and the first substring match wins, so "RobotEasy" gives
            // EASY and an unmatched name falls through to HARD.
            string s = robotNameOrDifficulty.ToLowerInvariant();
            if (s.Contains("none"))
            {
                return AiDifficulty.NONE;
            }

            if (s.Contains("easy"))
            {
                return AiDifficulty.EASY;
            }

            if (s.Contains("medium"))
            {
                return AiDifficulty.MEDIUM;
            }

            if (s.Contains("hard"))
            {
                return AiDifficulty.HARD;
            }

            if (s.Contains("tutorial"))
            {
                return AiDifficulty.TUTORIAL;
            }

            return AiDifficulty.HARD;
        }

        public static string GetRobotFromDifficulty(AiDifficulty difficulty)
        {
            if (difficulty == AiDifficulty.EASY)
            {
                return "RobotEasy";
            }

            if (difficulty == AiDifficulty.MEDIUM)
            {
                return "RobotMedium";
            }

            // NONE, TUTORIAL and HARD all map here.
            return "RobotHard";
        }

        public static double GetMovementProbability(AiDifficulty diff)
        {
            if (diff == AiDifficulty.TUTORIAL || diff == AiDifficulty.EASY)
            {
                return 0.2;
            }

            return 1;
        }

        public static double GetSacrificeProbability(AiDifficulty diff)
        {
            if (diff == AiDifficulty.TUTORIAL)
            {
                return 0.35;
            }

            if (diff == AiDifficulty.EASY)
            {
                return 0.5;
            }

            if (diff == AiDifficulty.MEDIUM)
            {
                return 0.75;
            }

            return 1;
        }

        public static void StableSort<T>(List<T> list, Comparison<T> compare)
        {
            if (list.Count < 2)
            {
                return;
            }

            // Works on an array copy and writes the result back into the same list; unlike
            // List.Sort, equal elements keep their original order.
            T[] a = list.ToArray();
            T[] aux = new T[a.Length];
            MergeSort(a, aux, 0, a.Length, compare);
            for (int i = 0; i < a.Length; i++)
            {
                list[i] = a[i];
            }
        }

        private static void MergeSort<T>(T[] a, T[] tmp, int from, int to, Comparison<T> compare)
        {
            if (to - from < 2)
            {
                return;
            }

            // Sorts the half-open range [from, to); tmp is one scratch buffer shared by all
            // recursion levels.
            int mid = (from + to) >> 1;
            MergeSort(a, tmp, from, mid, compare);
            MergeSort(a, tmp, mid, to, compare);
            int i = from;
            int j = mid;
            int k = from;
            while (i < mid && j < to)
            {
                // Takes from the right half only when strictly smaller, so on ties the left
                // element goes first, which keeps the sort stable.
                tmp[k++] = compare(a[j], a[i]) < 0 ? a[j++] : a[i++];
            }

            while (i < mid)
            {
                tmp[k++] = a[i++];
            }

            while (j < to)
            {
                tmp[k++] = a[j++];
            }

            Array.Copy(tmp, from, a, from, to - from);
        }

        public static long DoubleToLongBits(double d)
        {
            // Every NaN maps to one fixed bit pattern so all NaNs give the same long; other values
            // keep their raw IEEE 754 bits, so 0.0 and -0.0 differ.
            if (double.IsNaN(d))
            {
                return 0x7ff8000000000000L;
            }

            return BitConverter.DoubleToInt64Bits(d);
        }
    }
}
