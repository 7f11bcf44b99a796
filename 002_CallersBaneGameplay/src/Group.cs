/*
 * Turns candidate cards into ordered play sequences through a fixed pipeline: every non-empty
 * combination up to maxGroupSize, then only affordable ones, then removal of groups covered by a
 * later group, then every distinct ordering by type id. Example: affordable cards A and B of
 * different types, A's id lower, give [B], [A], [A, B]; the singles drop as subsets and the pair
 * becomes [A, B] and [B, A].
 */
namespace CallersBane.Gameplay
{
    using System;
    using System.Collections.Generic;
    public class Group
    {
        private readonly PermuteComparator comparator = new PermuteComparator();
        private readonly Combine<Card> combiner = new Combine<Card>();

        public List<List<Card>> GroupCards(List<Card> source, Resources available, Player.CostOffsets costs,
            int maxGroupSize)
        {
            if (source.Count == 0)
            {
                return new List<List<Card>>();
            }

            // n source cards give up to 2^n - 1 combinations before filtering, so the work grows
            // exponentially with hand size.
            List<List<Card>> combinations = combiner.GetCombinations(source, maxGroupSize);
            List<List<Card>> filteredCombinations = FilterAffordable(combinations, available, costs);
            List<List<Card>> removedSubsets = RemoveSubsets(filteredCombinations);
            return Permute(removedSubsets);
        }

        private List<List<Card>> Permute(List<List<Card>> groups)
        {
            var permutes = new List<List<Card>>();
            foreach (List<Card> c in groups)
            {
                permutes.AddRange(OrderedPermutations(c, comparator.Compare));
            }

            return permutes;
        }

        private List<List<Card>> FilterAffordable(List<List<Card>> groups, Resources available,
            Player.CostOffsets costs)
        {
            var affordableGroups = new List<List<Card>>();
            foreach (List<Card> group in groups)
            {
                var total = new Resources();
                foreach (Card c in group)
                {
                    // Each card's cost comes from costs.Get, and the group is kept only if the
                    // summed cost is affordable from available.
                    total.Add(costs.Get(c));
                }

                if (available.CanAfford(total))
                {
                    affordableGroups.Add(group);
                }
            }

            return affordableGroups;
        }

        /**
         * Removes subsets which is useless for our case, playing cards.
         */
        private List<List<Card>> RemoveSubsets(List<List<Card>> groups)
        {
            var groupsWithoutSubsets = new List<List<Card>>();
            for (int i = 0; i < groups.Count; i++)
            {
                List<Card> major = groups[i];
                bool subset = false;
                // Only later groups are checked; Combine emits every proper subset of cards before
                // its superset, and the affordability filter keeps that order.
                for (int j = i + 1; j < groups.Count; j++)
                {
                    if (IsSubset(major, groups[j]))
                    {
                        subset = true;
                        break;
                    }
                }

                if (!subset)
                {
                    groupsWithoutSubsets.Add(major);
                }
            }

            return groupsWithoutSubsets;
        }

        /**
         * Checks if a (major) is a special type of subset of b, namely if (b) contains the unique cards of (a)
         */
        private bool IsSubset(List<Card> a, List<Card> b)
        {
            // Matches by type id and ignores counts, so [A, A] counts as covered by a later [A, B]
            // of the same size.
            if (a.Count > b.Count)
            {
                return false;
            }

            foreach (Card card in a)
            {
                bool foundSimilar = false;
                foreach (Card other in b)
                {
                    if (card.Type.Id != other.Type.Id)
                    {
                        continue;
                    }

                    foundSimilar = true;
                    break;
                }

                if (!foundSimilar)
                {
                    return false;
                }
            }

            return true;
        }

        public static List<List<T>> OrderedPermutations<T>(List<T> elements, Comparison<T> comparator)
        {
            var permutations = new List<List<T>>();
            // Sorts a copy, so the caller's list is untouched; the sorted order is the first
            // permutation.
            var arr = new List<T>(elements);
            AiUtil.StableSort(arr, comparator);
            while (arr != null)
            {
                // A copy is stored because arr is rearranged in place for the next permutation.
                permutations.Add(new List<T>(arr));
                int first = -1;
                // Next-permutation step: find the rightmost element smaller than its right
                // neighbour; if there is none, the last ordering has been emitted.
                for (int i = arr.Count - 2; i >= 0; --i)
                {
                    if (comparator(arr[i], arr[i + 1]) < 0)
                    {
                        first = i;
                        break;
                    }
                }

                if (first == -1)
                {
                    arr = null;
                    continue;
                }

                T d = arr[first];
                int second = -1;
                // Rightmost element larger than arr[first]; one always exists because arr[first +
                // 1] is larger.
                for (int i = arr.Count - 1; i > first; --i)
                {
                    if (comparator(d, arr[i]) < 0)
                    {
                        second = i;
                        break;
                    }
                }

                {
                    T tmp = arr[first];
                    arr[first] = arr[second];
                    arr[second] = tmp;
                }
                // Swapping and then reversing the tail gives the next ordering; equal elements are
                // never swapped, so type ids [1, 1, 2] give three orderings, not six, and an empty
                // or one-card list gives one.
                arr.Reverse(first + 1, arr.Count - (first + 1));
            }

            return permutations;
        }

        private sealed class PermuteComparator
        {
            public int Compare(Card o1, Card o2)
            {
                // Cards of the same type compare equal, so their relative order is not permuted.
                return o1.Type.Id.CompareTo(o2.Type.Id);
            }
        }
    }
}
