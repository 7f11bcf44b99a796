/*
 * Finds every deck holding any of the given card ids and asks each deck to repair itself if
 * needed. Get pulls the shared instance from the server container.
 */
using System.Collections.Generic;
using com.valralor.commons.system.collections;
using platform.bootstrapper;
using platform.model.entity.deck;

namespace platform.service.deck
{
    public class DeckRepairer
    {
        public void RepairDecksWithCards(params long?[] cardIds)
        {
            // Null or empty input returns before any deck lookup is made.
            if (cardIds == null || cardIds.Length == 0)
            {
                return;
            }
            List<long?> cardIdsList = ArrayHelper.ToList<long?>(cardIds);
            // Converts the ids to plain longs for the collection overload, which does the lookup.
            List<long> convertedCardIdsList = cardIdsList.ConvertAll(id => id.Value);
            RepairDecksWithCards((ICollection<long>)convertedCardIdsList);
        }

        public void RepairDecksWithCards(ICollection<long> cardIds)
        {
            var decks = DeckCard.FindDecksFromCardIds(cardIds);
            foreach (DeckEntity deck in decks)
            {
                RepairDeck(deck);
            }
        }

        private static void RepairDeck(DeckEntity deck)
        {
            deck.RepairIfNeeded();
        }

        public static DeckRepairer Get()
        {
            return ServerContainer.GetContainer().GetComponent<DeckRepairer>();
        }
    }
}
