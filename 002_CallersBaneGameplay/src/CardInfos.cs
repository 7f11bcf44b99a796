/*
 * Summarises a set of cards by resource: total cost, the largest single-color cost and largest
 * whole cost per card color, and the colors ordered by total cost, largest first. The first
 * constructor takes ready values and starts maxTotal as a copy of max.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class CardInfos
    {
        private readonly Resources total;
        private readonly Resources max;
        private readonly Resources maxTotal = new Resources();
        private readonly List<ResourceType> order;

        public CardInfos(Resources total, Resources max, List<ResourceType> order)
        {
            this.total = total;
            this.max = max;
            this.order = order;
            foreach (ResourceType rt in ResourceTypes.All)
            {
                maxTotal.Set(rt, max.Get(rt));
            }
        }

        public CardInfos(IEnumerable<Card> cards)
        {
            total = new Resources();
            max = new Resources();
            order = new List<ResourceType>();
            foreach (Card c in cards)
            {
                total.Add(c.Cost());
                ResourceType rt = c.Color().Value;
                Resources resources = c.Cost();
                if (resources.Get(rt) > max.Get(rt))
                {
                    max.Set(rt, resources.Get(rt));
                }

                // maxTotal is keyed by the card's color but holds its whole cost: a card of color
                // A costing 2 A and 1 B raises maxTotal[A] to 3.
                if (resources.Total() > maxTotal.Get(rt))
                {
                    maxTotal.Set(rt, resources.Total());
                }

                if (!order.Contains(rt))
                {
                    order.Add(rt);
                }
            }

            // Example: color A cards totalling 5 and color B cards totalling 4 give [A, B]; equal
            // totals keep first-seen order because the sort is stable.
            AiUtil.StableSort(order, new Sorter(total).Compare);
        }

        public int GetMax(ResourceType rt)
        {
            return max.Get(rt);
        }

        public int GetMaxTotal(ResourceType rt)
        {
            return maxTotal.Get(rt);
        }

        public List<ResourceType> GetOrder()
        {
            // Returns the internal list itself, so changes made by a caller show up here.
            return order;
        }

        internal sealed class Sorter
        {
            private readonly Resources res;

            public Sorter(Resources res)
            {
                this.res = res;
            }

            /// <summary>
            /// Descending: returns 1 when a has less than b, so larger amounts sort first.
            /// </summary>
            public int Compare(ResourceType a, ResourceType b)
            {
                if (res.Get(a) < res.Get(b))
                {
                    return 1;
                }

                if (res.Get(a) > res.Get(b))
                {
                    return -1;
                }

                return 0;
            }
        }
    }
}
