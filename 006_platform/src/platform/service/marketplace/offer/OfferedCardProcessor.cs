/*
 * Takes a listed card out of the seller's hands. Ownership moves to the profile stored under the
 * uuid "@marketplace", and then decks holding the card are repaired.
 */
using com.valralor.commons.system;
using java.lang;
using JetBrains.Annotations;
using platform.model.entity;
using platform.model.entity.card;
using platform.service.card;
using platform.service.deck;
using platform.service.profile;

namespace platform.service.marketplace.offer
{
	public class OfferedCardProcessor
	{
		[NotNull]
		private readonly ProfileService profileService;
		[NotNull]
		private readonly CardService cardService;
		[NotNull]
		private readonly DeckRepairer deckRepairer;

		public OfferedCardProcessor([NotNull] ProfileService profileService, [NotNull] CardService cardService, [NotNull] DeckRepairer deckRepairer) {
			this.profileService = profileService;
			this.cardService = cardService;
			this.deckRepairer = deckRepairer;
		}

		public void ProcessCard([NotNull]Card card) {
			ObjectHelper.VerifyNotNull("Card", card);
			// That profile must exist in the database; without it, no offer can be created.
			Profile marketplaceProfile = profileService.GetByUuid("@marketplace");
			if(marketplaceProfile == null){
				throw new RuntimeException("Marketplace profile (@marketplace) is missing in database.");
			}
			cardService.ChangeOwner(card, (int)marketplaceProfile.Id());
			// Runs after the ownership change, so decks that reference a card the seller no longer
			// owns are repaired.
			deckRepairer.RepairDecksWithCards(card.Id());
		}
	}
}
