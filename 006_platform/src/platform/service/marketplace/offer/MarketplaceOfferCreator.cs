/*
 * Puts a card up for sale: it loads the card, runs the composite offer validator, moves the card
 * to the marketplace profile and saves an offer. The steps must stay in this order. The card
 * validator checks that the seller still owns the card, and that check would fail once ownership
 * has moved.
 */
using com.valralor.commons.system;
using JetBrains.Annotations;
using platform.model.entity;
using platform.model.entity.card;
using platform.model.entity.marketplace;
using platform.service.card;
using platform.service.marketplace.validation.offer;

namespace platform.service.marketplace.offer
{
	public class MarketplaceOfferCreator
	{
		[NotNull]
		private readonly CardService cardService;
		[NotNull]
		private readonly MarketplaceOfferValidator offerValidator;
		[NotNull]
		private readonly OfferedCardProcessor offeredCardProcessor;
		[NotNull]
		private readonly MarketplaceOfferService offerService;

		public MarketplaceOfferCreator([NotNull] CardService cardService, [NotNull] MarketplaceOfferValidator offerValidator, [NotNull] OfferedCardProcessor offeredCardProcessor, [NotNull] MarketplaceOfferService offerService) {
			this.cardService = cardService;
			this.offerValidator = offerValidator;
			this.offeredCardProcessor = offeredCardProcessor;
			this.offerService = offerService;
		}

		[NotNull]
		public MarketplaceOfferEntity CreateMarketplaceOffer(long? cardId,[NotNull]Profile profile,[NotNull]int price) {
			ObjectHelper.VerifyNotNull("Card id", cardId);
			ObjectHelper.VerifyNotNull("Profile", profile);
			// A missing card raises NotFoundException rather than producing a validation message.
			Card card = cardService.GetById(cardId);
			if(card == null){
				throw new NotFoundException(string.Format("Card not found for id {0}.", cardId.Value));
			}
			string validationMessage = offerValidator.GetValidationMessage(card, profile, price);
			if(validationMessage != null){
				throw new InvalidOfferException(validationMessage);
			}
			// Ownership passes to the marketplace profile before the offer is saved, and decks
			// holding the card are repaired.
			offeredCardProcessor.ProcessCard(card);
			return offerService.CreateOffer(card, profile, price);
		}
	}
}
