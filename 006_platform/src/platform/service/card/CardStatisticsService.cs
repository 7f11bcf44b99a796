/*
 * Deletes all stored statistics for one card by passing its id as a one-element set.
 */
using java.util;
using platform.model.entity.card;

namespace platform.service.card
{
    public class CardStatisticsService
    {
        public void ClearStats(Card card)
        {
            CardStatEntity.DeleteAll(new JavaHashSet<long> { card.Id().Value });
        }
    }
}
