/*
 * Rejects a purchase when the buyer is the seller, or lacks the gold for the offer price;
 * otherwise returns null.
 */
using JetBrains.Annotations;
using platform.model.entity;
using platform.model.entity.marketplace;
using platform.service.gold;

namespace platform.service.marketplace.validation.deal
{
	public class MarketplaceDealBuyerValidator : MarketplaceDealValidator
	{
		private readonly ProfileGoldBalanceValidator goldAmountValidator;

		public MarketplaceDealBuyerValidator([NotNull] ProfileGoldBalanceValidator goldAmountValidator) {
			this.goldAmountValidator = goldAmountValidator;
		}

		public string GetValidationMessage(MarketplaceOfferEntity marketplaceOffer, Profile profile) {
			// Compares the buyer's id with the seller id stored on the offer.
			if(profile.Id().Equals(marketplaceOffer.GetSellerId())){
				return "You can't buy your own scroll.";
			}
			// The gold check uses the offer price alone; the fee is not part of it.
			if(!goldAmountValidator.HasAmount(profile, marketplaceOffer.GetPrice())){
				return "You do not have enough gold to buy this scroll.";
			}
			return null;
		}
	}
}
