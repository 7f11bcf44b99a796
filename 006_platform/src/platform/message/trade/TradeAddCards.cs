/*
 * Adds some of the sender's cards to the current trade after checking the request and every card,
 * then posts the updated TradeView to both trading profiles. Any failed check returns before
 * TradeService is called, so a rejected request leaves the trade as it was.
 */
using System.Collections.Generic;
using platform.model.entity.card;
using platform.service;
using platform.service.trade;

namespace platform.message.trade
{
    public class TradeAddCards : TradeMessage
    {
        public List<long> cardIds;

        public override Message Handle()
        {
            if (cardIds == null)
                return Fail("You must specify 'cardIds'.");

            if (cardIds.Count == 0)
                return Fail("You tried to add 0 cards to a trade.");

            var cards = Card.FindCardsByOwner(cardIds, sender);
            if (cards == null)
                return Fail("Could not get list of cards to trade.");

            // The lookup must return as many cards as ids were sent; otherwise nothing is added.
            if (cards.Count != cardIds.Count)
                return Fail("Could not get all cards to trade.");

            // Every card must be tradable and of a public type; the first one that is not fails
            // the whole request.
            foreach (var card in cards)
            {
                if (!card.tradable)
                    return Fail("One or more of the card are not tradable.");
                if (!card.type.available)
                    return Fail("You can't trade cards that are not public.");
            }

            var view = TradeService.AddCards(sender, cards);
            MessageCenter.Post(view, view.from.profile, view.to.profile);
            return Ok();
        }
    }
}
