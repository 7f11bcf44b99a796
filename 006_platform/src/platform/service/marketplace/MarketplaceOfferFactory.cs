/*
 * Wraps the MarketplaceOfferEntity constructor, building an offer from a card, a profile and an
 * integer price.
 */
using platform.model.entity;
using platform.model.entity.marketplace;
using platform.model.entity.card;
namespace platform.service.marketplace
{
 public class MarketplaceOfferFactory
    {
     public MarketplaceOfferEntity CreateOffer(Card card, Profile profile, int price)
    {
        
        return new MarketplaceOfferEntity(card, profile, price);
    }
    }
}
