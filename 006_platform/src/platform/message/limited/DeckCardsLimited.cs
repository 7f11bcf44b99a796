/*
 * Returns the contents of one unclaimed limited deck of the sender, looked up by its deck name.
 * The lookup goes from the limited entity to its deck record and then to its card rows. If any
 * step finds nothing, it throws an ArgumentException naming the deck.
 */
using System;
using System.Collections.Generic;
using platform.model.entity.card;
using platform.model.entity.limited;
using platform.service.limited;
using platform.util;
using platform.message.deck;

namespace platform.message.limited
{
    public class DeckCardsLimited : LimitedMessage
    {
        public string deck;
        public override Message Handle()
        {
            if (deck == null) throw new ArgumentException("The argument 'deck' is missing from DeckCardsLimited.");
            LimitedEntity entity = LimitedEntity.FindUnclaimed(sender, deck);
            if (entity == null) throw new ArgumentException("Could not find the limited entity for the deck " + deck);
            LimitedDeckEntity deckEntity = LimitedDeckEntity.Find(entity);

            if (deckEntity == null) throw new ArgumentException("Could not find the limited deck for "+deck);
            
            List<LimitedDeckCardEntity> cards = LimitedDeckCardEntity.FindFor(entity);

            if (cards == null) throw new ArgumentException("Could not find the limited deck cards for "+deck);

            // The reply is a DeckCards message built from the stored name, metadata, converted
            // cards and resources, with the last flag set to true.
            return new DeckCards(deckEntity.name, deckEntity.metadata, LimitedService.ToCards(cards),
                DeckUtil.GetResources(deckEntity.resources), true);
        }
    }
}
