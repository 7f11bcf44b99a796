/*
 * Checks that the offered card still belongs to the marketplace profile, where listing moved it. A
 * null card or any other owner is reported as an invalid scroll.
 */
using JetBrains.Annotations;
using platform.model.entity;
using platform.model.entity.card;
using platform.model.entity.marketplace;
using platform.service.profile;

namespace platform.service.marketplace.validation.deal
{
	public class MarketplaceDealCardValidator : MarketplaceDealValidator
	{
		[NotNull]
		private readonly ProfileService profileService;

		public MarketplaceDealCardValidator([NotNull] ProfileService profileService) {
			this.profileService = profileService;
		}

		/// <summary>
		/// Static, so the looked-up profile is cached once and shared by all instances.
		/// </summary>
		private static Profile marketplaceProfile;

		public string GetValidationMessage(MarketplaceOfferEntity marketplaceOffer, Profile profile) {
			Card card = marketplaceOffer.GetCard();
			if(card == null || !card.owner.Equals(GetMarketplaceProfile().Id())){
				return "Invalid scroll.";
			}
			return null;
		}

		[CanBeNull]
		private Profile GetMarketplaceProfile() {
			// Looks the profile up on first use and reuses it afterwards; a null result is looked
			// up again on the next call.
			lock (this) {
				if(marketplaceProfile == null){
					marketplaceProfile = profileService.GetByUuid("@marketplace");
				}
				return marketplaceProfile;
			}
		}
	}
}
