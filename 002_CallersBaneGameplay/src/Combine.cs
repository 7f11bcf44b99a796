using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class Combine<T>
    {
        public List<List<T>> GetCombinations(List<T> source, int maxSize)
        {
            var @out = new List<List<T>>();
            // Every non-empty subset is a bitmask from 1 to 2^n-1; at more than 30 cards the int
            // overflows.
            int waysOfCombine = (int) System.Math.Pow(2, source.Count) - 1;

            // iterate over each number of ways
            for (int i = 1; i <= waysOfCombine; i++)
            {
                // find individual values of each way
                var combination = new LinkedList<T>();
                int number = i;

                // creating same number of digits as the given array
                for (int j = source.Count - 1; j >= 0; j--)
                {
                    // The lowest bit maps to the last item, and AddFirst keeps the source order.
                    if ((number & 1) != 0)
                    {
                        combination.AddFirst(source[j]);
                    }

                    number = number >> 1;
                }

                // we don't want empty buckets, nor those that are too big
                if (combination.Count <= maxSize)
                {
                    @out.Add(new List<T>(combination));
                }
            }

            return @out;
        }
    }
}
