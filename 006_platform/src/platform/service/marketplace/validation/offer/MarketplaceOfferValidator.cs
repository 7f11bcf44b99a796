/*
 * Checks a seller's card listing at a given integer price and returns a validation message string.
 */
using platform.model.entity;
using platform.model.entity.card;

namespace platform.service.marketplace.validation.offer {
	public interface MarketplaceOfferValidator {
		string GetValidationMessage(Card card, Profile seller, int currentPrice);
	}
}
