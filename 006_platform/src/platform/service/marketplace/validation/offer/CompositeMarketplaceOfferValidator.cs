/*
 * Combines offer checks. Each validator is registered once. GetValidationMessage asks them in
 * registration order and returns the first non-null message, or null when every check passes or
 * none are registered.
 */
using System.Collections.Generic;
using com.valralor.commons.system;
using JetBrains.Annotations;
using platform.model.entity;
using platform.model.entity.card;
using platform.service.marketplace.offer;

namespace platform.service.marketplace.validation.offer
{
	public class CompositeMarketplaceOfferValidator : MarketplaceOfferValidator
	{
		private readonly List<MarketplaceOfferValidator> validators = new List<MarketplaceOfferValidator>();

		public string GetValidationMessage(Card card, Profile profile, int price) {
			foreach(MarketplaceOfferValidator validator in validators){
				string validationMessage = validator.GetValidationMessage(card, profile, price);
				if(validationMessage != null){
					return validationMessage;
				}
			}
			return null;
		}

		public void RegisterValidator([NotNull]MarketplaceOfferValidator validator) {
			ObjectHelper.VerifyNotNull("Validator", validator);
			// Contains stops a repeated registration from making a check run twice.
			if(!validators.Contains(validator)){
				validators.Add(validator);
			}
		}
	}
}
