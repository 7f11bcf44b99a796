/*
 * Rejects a deal when the offer reports itself expired; the expiry rule lives in the entity.
 */
using com.valralor.commons.system;
using platform.model.entity;
using platform.model.entity.marketplace;

namespace platform.service.marketplace.validation.deal
{
	public class MarketplaceDealOfferValidator : MarketplaceDealValidator
	{
		public string GetValidationMessage(MarketplaceOfferEntity marketplaceOffer, Profile profile) {
			if(marketplaceOffer.IsExpired()){
				return "This offer has expired.";
			}
			return null;
		}
	}
}
