using platform.model.entity;
using platform.model.entity.marketplace;

namespace platform.service.marketplace.deal {
	/// <summary>
	/// What follows a marketplace purchase once the buyer has paid and holds the card: recording
	/// the sale, removing the offer and telling the seller.
	/// </summary>
	public interface MarketplaceDealPostProcessor {
		void ProcessDeal(MarketplaceOfferEntity offer, Profile buyer);
	}
}
