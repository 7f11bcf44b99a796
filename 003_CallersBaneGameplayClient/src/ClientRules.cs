using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay.Client
{
    /// <summary>
    /// The small pieces of card and targeting rules the client applies itself, decided
    /// locally from the data in the game state.
    /// </summary>
    public static class ClientRules
    {
        /// <summary>
        /// Whether the player can afford a card's cost out of its resources: the four
        /// basic resources and the scroll resource, which can stand in for any of them.
        /// </summary>
        public static bool CanAfford(int[] available, CardType t)
        {
            // Index 4 is the scroll resource. Each cost is checked alone against scroll, so scroll
            // is not split between costs and two costs may both lean on the same scroll.
            int scroll = available[4];
            // Index order is decay 0, order 1, energy 2, growth 3, matching the mapping below.
            return t.CostDecay <= available[0] + scroll
                && t.CostEnergy <= available[2] + scroll
                && t.CostGrowth <= available[3] + scroll
                && t.CostOrder <= available[1] + scroll;
        }

        /// <summary>Distance check between two tiles, understanding rows shift by half a hex for odd/even rows.</summary>
        public static bool AreAdjacent(int rowA, int colA, int rowB, int colB)
        {
            if (rowA == rowB)
                return Math.Abs(colA - colB) == 1;
            if (Math.Abs(rowA - rowB) > 1)
                return false;
            // Odd rows sit half a hex further out than even rows, so a neighbour in the adjacent
            // row is off by half a column.
            float shiftA = rowA % 2 != 0 ? 0.5f : -0.5f;
            // 0.51 leaves room for float error at exactly 0.5.
            return Math.Abs(shiftA + colA - colB) <= 0.51f;
        }

        /// <summary>Whether a player may sacrifice a card for a given kind of return while weaving.</summary>
        public static bool AllowSacrifice(SacrificeType resource, int handSize, int maxScrollsForCycle,
            int[] output, IEnumerable<ResourceType> deckResources)
        {
            if (resource == SacrificeType.CARDS)
                return handSize <= maxScrollsForCycle;
            if (resource == SacrificeType.SPECIAL)
            {
                // Every deck resource other than scroll must already exceed current scroll output;
                // ResourceType values are used as output indices.
                int target = output[4] + 1;
                foreach (ResourceType r in deckResources)
                {
                    if (r != ResourceType.SPECIAL && output[(int)r] < target)
                        return false;
                }
            }
            // Other sacrifice kinds are always allowed; an empty deck list also allows a scroll
            // sacrifice.
            return true;
        }
    }
}
