/*
 * Removes one of the sender's cards from the current trade and posts the updated view to both
 * parties. The card id is required and must resolve to a card through FindCardByOwner, or the
 * request fails before the trade is touched.
 */
using platform.model.entity;
using platform.model.entity.card;
using platform.service;
using platform.service.trade;

namespace platform.message.trade
{
    public class TradeRemoveCard : TradeMessage
    {
        public long? cardId;

        public override Message Handle()
        {
            if (!cardId.HasValue)
                return Fail("You must specify 'cardId'.");

            var card = Card.FindCardByOwner(cardId, sender);
            if (card == null)
                return Fail("Trying to trade with a non existant card.");

            var view = TradeService.RemoveCard(sender, card);

            MessageCenter.Post(view, view.from.profile, view.to.profile);
            return Ok();
        }
    }
}
