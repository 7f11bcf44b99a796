/*
 * Pushes the sender's limited collection to them. While the collection holds fewer cards than the
 * collection size, it also pushes the next cards to choose from. Handle returns null because the
 * replies are already posted.
 */
using System;
using System.Collections.Generic;
using platform.model.entity.card;
using platform.service;
using platform.service.limited;

namespace platform.message.limited
{ 
    public class GetCollectionLimited : LimitedMessage
    {
        private List<Card> cards;

        public override Message Handle()
        {
            cards = LimitedService.GetCollectionCards(sender);
            MessageCenter.Post(this, sender);

            if (cards.Count < LimitedService.COLLECTION_SIZE)
            {
                MessageCenter.Post(new NextCardsLimited(sender), sender);
            }

            return null;
        }
    }
    
}
