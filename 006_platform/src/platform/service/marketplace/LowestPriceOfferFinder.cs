/*
 * Finds the cheapest marketplace offer for a card type, optionally narrowed to one card level.
 * Each public overload fetches a list from MarketplaceOfferFinder, picking the level query when
 * level is non-null and the type-only query otherwise; the profile overload uses the finder's
 * queries that also take that profile. The fetched list then goes to a shared linear scan that
 * keeps the lowest price.
 */
using System.Collections.Generic;
using platform.model.entity;
using platform.model.entity.marketplace;
namespace platform.service.marketplace
{
 public class LowestPriceOfferFinder
    {
     public LowestPriceOfferFinder(MarketplaceOfferFinder marketplaceOfferFinder)
    {
        
        this.marketplaceOfferFinder = marketplaceOfferFinder;
    }
     public MarketplaceOfferEntity FindOfferWithLowestPrice(short? cardTypeId, sbyte? level, Profile profile)
    {

        ICollection<MarketplaceOfferEntity> marketplaceOffers = FindMarketplaceOffers(cardTypeId, level, profile);
        return FindOfferWithLowestPrice(marketplaceOffers);
    }
    private List<MarketplaceOfferEntity> FindMarketplaceOffers(short? cardTypeId, sbyte? level, Profile profile)
    {
        
        // A null level widens the search to every level of the card type rather than matching
        // offers with no level.
        if (level != null)
        {
            return marketplaceOfferFinder.FindForCardTypeAndLevelAndNotProfile(cardTypeId, level, profile);
        }
        else
        {
            return marketplaceOfferFinder.FindForCardTypeAndNotProfile(cardTypeId, profile);
        }
    }
     public MarketplaceOfferEntity FindOfferWithLowestPrice(short? cardTypeId, sbyte? level)
    {

        ICollection<MarketplaceOfferEntity> marketplaceOffers = FindMarketplaceOffers(cardTypeId, level);
        return FindOfferWithLowestPrice(marketplaceOffers);
    }
    private List<MarketplaceOfferEntity> FindMarketplaceOffers(short? cardTypeId, sbyte? level)
    {
        
        if (level != null)
        {
            return marketplaceOfferFinder.FindForCardTypeAndLevel(cardTypeId, level);
        }
        else
        {
            return marketplaceOfferFinder.FindForCardType(cardTypeId);
        }
    }
    /// <summary>
    /// Returns null for an empty collection. Only a strictly lower price replaces the current pick,
    /// so ties keep the first offer met. Example: prices 5, 3, 3 select the first 3.
    /// </summary>
    private static MarketplaceOfferEntity FindOfferWithLowestPrice(ICollection<MarketplaceOfferEntity> marketplaceOffers)
    {
     MarketplaceOfferEntity lowestPricedOffer = null;
     if (marketplaceOffers.Count != 0)
    {
        foreach (MarketplaceOfferEntity offer in marketplaceOffers)
        {
            if (lowestPricedOffer == null || offer.GetPrice() < lowestPricedOffer.GetPrice())
            {
                lowestPricedOffer = offer;
            }
        }
    }
    return lowestPricedOffer;
}
 private readonly MarketplaceOfferFinder marketplaceOfferFinder;
    }
}
