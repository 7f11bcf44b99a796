/*
 * Contract for carrying out a buyer profile's purchase of a marketplace offer.
 */
using platform.model.entity;
using platform.model.entity.marketplace;

namespace platform.service.marketplace.deal {
	public interface MarketplaceDealProcessor {
		void ProcessDeal(MarketplaceOfferEntity offer, Profile buyer);
	}
}
