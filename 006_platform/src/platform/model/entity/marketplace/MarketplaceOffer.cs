using platform.model.entity.card;

namespace platform.model.entity.marketplace
{
    /// <summary>
    /// What the client is shown of an offer: its id, the card and the price.
    /// </summary>
    public class MarketplaceOffer
    {
        private readonly long? offerId;
        private readonly Card card;
        private readonly int price;

        public MarketplaceOffer(MarketplaceOfferEntity entity)
        {
            offerId = entity.Id();
            card = entity.GetCard();
            price = entity.GetPrice();
        }
    }
}
