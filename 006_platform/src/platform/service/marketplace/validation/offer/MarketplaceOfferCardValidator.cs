/*
 * Allows a listing only when the profile owns the card, the card is tradable and no offer for it
 * exists yet, checked in that order.
 */
using JetBrains.Annotations;
using platform.model.entity;
using platform.model.entity.card;
using platform.model.entity.marketplace;
using platform.service.marketplace.offer;

namespace platform.service.marketplace.validation.offer
{
	public class MarketplaceOfferCardValidator : MarketplaceOfferValidator
	{
		[NotNull]
		private readonly MarketplaceOfferFinder marketplaceOfferFinder;

		public MarketplaceOfferCardValidator([NotNull] MarketplaceOfferFinder marketplaceOfferFinder) {
			this.marketplaceOfferFinder = marketplaceOfferFinder;
		}

		public string GetValidationMessage(Card card, Profile profile, int price) {
			// Listing moves ownership to the marketplace profile, so an already listed card
			// usually fails here, before the duplicate check is reached.
			if(!profile.Id().Equals(card.owner)){
				return "You do not own the scroll that you're trying to sell.";
			}
			if(!card.tradable){
				return "This scroll is not tradeable.";
			}
			if(IsAlreadyOffered(card)){
				return "This scroll is already up for sale.";
			}
			return null;
		}

		private bool IsAlreadyOffered([NotNull]Card card) {
			// Any existing offer for the card counts, whoever made it.
			var offers = marketplaceOfferFinder.FindForCard(card);
			return offers.Count != 0;
		}
	}
}
