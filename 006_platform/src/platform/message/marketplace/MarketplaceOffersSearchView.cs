/*
 * Finds the lowest priced offer for a card type and optional level for the sender. It replies with
 * that offer and the number of copies for sale, or with Fail when nothing matches.
 */
using System;
using platform.model.entity.marketplace;
using platform.util;

namespace platform.message.marketplace
{
    public class MarketplaceOffersSearchView : MarketplaceMessage
    {
      private short? cardTypeId;
        private sbyte? cardLevel;
        private MarketplaceOffer offer;
        private int copiesForSale;

        public MarketplaceOffersSearchView(short? cardTypeId, sbyte? cardLevel, MarketplaceOffer offer, int copiesForSale)
        {
            this.cardTypeId = cardTypeId;
            this.cardLevel = cardLevel;
            this.offer = offer;
            this.copiesForSale = copiesForSale;
        }

        public override platform.message.Message Handle()
        {
            try
            {
                MarketplaceOfferEntity entity = GetMarketplaceService().GetLowestPriceOfferFor(cardTypeId, cardLevel, sender);
                if (entity == null)
                {
                    return Fail("No matching offers.");
                }
                else
                {
                    // Copies are counted at the level of the found offer's card rather than the
                    // requested level, so a request without a level still gets a count for one
                    // specific level.
                    int copiesForSale = GetMarketplaceService().GetCopiesForSale(cardTypeId, entity.GetCard().level);

                    return new MarketplaceOffersSearchView(cardTypeId, cardLevel, Map(entity), copiesForSale);
                }
            }
            catch (ArgumentException e)
            {
                return Fail(e.Message);
            }
        }
    }
}
