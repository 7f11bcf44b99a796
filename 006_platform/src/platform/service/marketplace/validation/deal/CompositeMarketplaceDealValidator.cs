/*
 * Combines deal checks. RegisterValidator adds each check once. GetValidationMessage runs the
 * checks in registration order and returns the first non-null message, or null when all pass or
 * none are registered.
 */
using System.Collections.Generic;
using com.valralor.commons.system;
using JetBrains.Annotations;
using platform.model.entity;
using platform.model.entity.marketplace;

namespace platform.service.marketplace.validation.deal
{
	public class CompositeMarketplaceDealValidator : MarketplaceDealValidator
	{
		private readonly List<MarketplaceDealValidator> validators = new List<MarketplaceDealValidator>();

		public string GetValidationMessage(MarketplaceOfferEntity marketplaceOffer, Profile profile) {
			foreach(MarketplaceDealValidator validator in validators){
				string validationMessage = validator.GetValidationMessage(marketplaceOffer, profile);
				// Stops at the first failure, so later checks are skipped. For example, an expired
				// offer the buyer made themselves reports expiry, not self-purchase.
				if(validationMessage != null){
					return validationMessage;
				}
			}
			return null;
		}

		public void RegisterValidator([NotNull]MarketplaceDealValidator validator) {
			ObjectHelper.VerifyNotNull("Validator", validator);
			if(!validators.Contains(validator)){
				validators.Add(validator);
			}
		}
	}
}
