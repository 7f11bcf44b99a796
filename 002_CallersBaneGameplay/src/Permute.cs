/*
 * Produces every ordering of a list by swapping an element into the last slot, recursing on the
 * rest, and swapping it back. The source list is reordered during the run and restored afterwards.
 * For [a,b] the result is [[b,a],[a,b]]; n items give n! lists, and an empty list gives an empty
 * result.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class Permute<T>
    {
        public List<List<T>> PermuteAll(List<T> source)
        {
            List<List<T>> outList = new List<List<T>>();
            Perm2(source, source.Count, outList);
            return outList;
        }

        void Perm2(List<T> source, int n, List<List<T>> ps)
        {
            // Each finished ordering is copied, so later swaps on the source do not change it.
            if (n == 1)
                ps.Add(new List<T>(source));
            else
            {
                for (int i = 0; i < n; i++)
                {
                    Swap(source, i, n - 1);
                    Perm2(source, n-1, ps);
                    Swap(source, i, n - 1);
                }
            }
        }

        private static void Swap(List<T> source, int i, int j)
        {
            T temp = source[i];
            source[i] = source[j];
            source[j] = temp;
        }
    }
}
