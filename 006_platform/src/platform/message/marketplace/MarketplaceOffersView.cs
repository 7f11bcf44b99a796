/*
 * Lists the marketplace offers returned for the sender, mapped to client offers. The new instance
 * also carries the sender's profile id and the per-profile offer limit.
 */
using platform.message;
using platform.model.entity.marketplace;
using platform.model.entity.vars;
using System;
using System.Collections.Generic;
using platform.service.marketplace;

namespace platform.message.marketplace
{
    public class MarketplaceOffersView:MarketplaceMessage
    {
        private readonly List<MarketplaceOffer> offers;
        private readonly int? profileId;
        /// <summary>
        /// Read from the settings each time an instance is created, so the reply reports the limit
        /// in force when it is built.
        /// </summary>
        private readonly int maxNumOffers = Vars.MarketplaceOffersPerProfile();

        public MarketplaceOffersView(List<MarketplaceOffer> offers, int? profileId)
        {
            this.offers = offers;
            this.profileId = profileId;
        }

        public override platform.message.Message Handle()
        {
            try
            {
                List<MarketplaceOfferEntity> offerEntities = GetMarketplaceService().GetOffers(sender);
                return new MarketplaceOffersView(Map(offerEntities), sender.Id());
            }
            catch (ArgumentException ex)
            {
                return Fail(ex.Message);
            }
        }
    }
}
