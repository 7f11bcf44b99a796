/*
 * Bounds an offer's price. MAX_LIMIT is exclusive, so 50000 is rejected and 49999 passes; the
 * lower bound comes from GetMinPrice.
 */
using JetBrains.Annotations;
using platform.model.entity;
using platform.model.entity.card;

namespace platform.service.marketplace.validation.offer
{
	public class MarketplaceOfferPriceValidator : MarketplaceOfferValidator
	{
		public string GetValidationMessage(Card card, Profile profile, int price) {
			if(price >= MAX_LIMIT){
				return "The price of your offer is too high.";
			}
			if(!IsAboveRarityLimit(card, price)){
				return "The price of your offer is too low.";
			}
			return null;
		}

		private static bool IsAboveRarityLimit([NotNull]Card card, int price) {
			int minPrice = GetMinPrice(card.GetType_().rarity);
			return price >= minPrice;
		}

		/// <summary>
		/// Returns COMMON_MIN_PRICE for every rarity, so the minimum is 0 and a price of -1 is
		/// reported as too low.
		/// </summary>
		private static int GetMinPrice(int rarity) {
			if(rarity == 1){
				return COMMON_MIN_PRICE;
			}
			return COMMON_MIN_PRICE;
		}

		public const int MAX_LIMIT = 50000;

		public const int COMMON_MIN_PRICE = 0;

		public const int UNCOMMON_MIN_PRICE = 0;

		public const int RARE_MIN_PRICE = 0;
	}
}
