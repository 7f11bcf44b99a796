/*
 * Caps how many offers one profile may have at once, using the limit from
 * Vars.MarketplaceOffersPerProfile.
 */
using platform.model.entity;
using platform.model.entity.card;
using platform.model.entity.vars;
using platform.service.marketplace.offer;

namespace platform.service.marketplace.validation.offer
{
	public class MarketplaceOfferProfileValidator : MarketplaceOfferValidator
	{
		private readonly MarketplaceOfferFinder marketplaceOfferFinder;

		public MarketplaceOfferProfileValidator(MarketplaceOfferFinder marketplaceOfferFinder) {
			this.marketplaceOfferFinder = marketplaceOfferFinder;
		}

		public string GetValidationMessage(Card card, Profile profile, int price) {
			int limit = Vars.MarketplaceOffersPerProfile();
			// Counts offers before the new one is added. With a limit of 10, a seller with 9
			// offers may list one more, and a seller with 10 is refused.
			if(GetOffersCount(profile) >= limit){
				return "You cannot have more than " + limit + " offers active at a time.";
			}
			return null;
		}

		private int GetOffersCount(Profile profile) {
			var offers = marketplaceOfferFinder.FindForProfile(profile);
			return offers.Count;
		}
	}
}
