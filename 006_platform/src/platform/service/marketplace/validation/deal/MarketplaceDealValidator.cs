/*
 * Checks a buyer against a marketplace offer and returns a validation message as a string.
 */
using platform.model.entity;
using platform.model.entity.marketplace;

namespace platform.service.marketplace.validation.deal {
	public interface MarketplaceDealValidator {
		string GetValidationMessage(MarketplaceOfferEntity offer, Profile buyer);
	}
}
