/*
 * Runs a purchase: it loads the offer by id and asks the deal validator for a message. Only when
 * that message is null does it hand the offer to the processor and then the post-processor. Both
 * failure paths throw before any processor runs, and the validators only read. Callers commit the
 * result; MarketplaceService does so under its lock.
 */
using com.valralor.commons.system;
using JetBrains.Annotations;
using platform.model.entity;
using platform.model.entity.marketplace;
using platform.service.marketplace.history;
using platform.service.marketplace.validation.deal;

namespace platform.service.marketplace.deal
{
	public class MarketplaceDealMaker
	{
		[NotNull]
		private readonly MarketplaceOfferFinder offerFinder;
		[NotNull]
		private readonly MarketplaceDealValidator dealValidator;
		[NotNull]
		private readonly MarketplaceDealProcessor dealProcessor;
		[NotNull]
		private readonly MarketplaceDealPostProcessor dealPostProcessor;

		public MarketplaceDealMaker([NotNull] MarketplaceOfferFinder offerFinder, [NotNull] MarketplaceDealValidator dealValidator, [NotNull] MarketplaceDealProcessor dealProcessor, [NotNull] MarketplaceDealPostProcessor dealPostProcessor) {
			this.offerFinder = offerFinder;
			this.dealValidator = dealValidator;
			this.dealProcessor = dealProcessor;
			this.dealPostProcessor = dealPostProcessor;
		}

		public void MakeDeal([NotNull]long? offerId, [NotNull]Profile profile) {
			ObjectHelper.VerifyNotNull("Offer id", offerId);
			ObjectHelper.VerifyNotNull("Profile", profile);
			MarketplaceOfferEntity offer = offerFinder.Find(offerId);
			// Unknown ids end here, and so does an offer already bought, because the
			// post-processor deleted it.
			if(offer == null){
				throw new NotFoundException(string.Format("Marketplace offer not found for id {0}.", offerId.Value));
			}
			string validationMessage = dealValidator.GetValidationMessage(offer, profile);
			// A null message means every registered check passed; any text is the first failing
			// check's message.
			if(validationMessage != null){
				throw new platform.service.marketplace.validation.deal.InvalidDealException(validationMessage);
			}
			MakeDeal(offer, profile);
		}

		/// <summary>
		/// The processor must run first, because the post-processor deletes the offer that the
		/// processor reads the card and price from.
		/// </summary>
		private void MakeDeal([NotNull]MarketplaceOfferEntity offer, [NotNull]Profile buyer) {
			dealProcessor.ProcessDeal(offer, buyer);
			dealPostProcessor.ProcessDeal(offer, buyer);
		}
	}
}
