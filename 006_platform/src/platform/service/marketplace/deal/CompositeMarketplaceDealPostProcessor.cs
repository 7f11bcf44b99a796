/*
 * Finishes a deal after gold and ownership have moved. It records a transaction for the sale,
 * deletes the offer and notifies the seller. The logged transaction is what the seller later
 * claims through MarketplaceService.Claim.
 */
using com.valralor.commons.ioc.container;
using com.valralor.commons.system;
using JetBrains.Annotations;
using platform.message.message;
using platform.model.entity;
using platform.model.entity.card;
using platform.model.entity.message;
using platform.model.entity.marketplace;
using platform.service.achievement;
using platform.service.card;
using platform.service.gold;
using platform.service.marketplace.history;
using platform.service.marketplace.offer;
using platform.service.profile;

namespace platform.service.marketplace.deal
{
	public class CompositeMarketplaceDealPostProcessor : MarketplaceDealPostProcessor, MarketplaceDealProcessor
	{
		[NotNull]
		private readonly MarketplaceTransactionLogger transactionLogger;
		[NotNull]
		private readonly MarketplaceOfferService offerService;

		public CompositeMarketplaceDealPostProcessor([NotNull]MarketplaceTransactionLogger transactionLogger, [NotNull] MarketplaceOfferService offerService) {
			this.transactionLogger = transactionLogger;
			this.offerService = offerService;
		}

		public void ProcessDeal([NotNull]MarketplaceOfferEntity offer, [NotNull]Profile buyer) {
			// Logged before the delete, so the transaction is built from the offer while it still
			// exists.
			transactionLogger.LogTransaction(offer, buyer);
			offerService.Delete(offer);
			NotifySeller(offer);
		}

		/// <summary>
		/// A persisted message of this type is saved only if the seller has none yet, so repeated
		/// sales do not add more, but a live notification is posted every time. If the seller's
		/// profile cannot be found, nothing is sent.
		/// </summary>
		private static void NotifySeller([NotNull]MarketplaceOfferEntity offer) {
			MessageEntity.Type type = MessageEntity.Type.SOLD_MARKET_SCROLLS;
			Profile profile = ProfileService.Get().GetById(offer.GetSellerId());
			if(profile != null){
				if(!MessageEntity.Has(profile, type)){
					new MessageEntity(profile, MessageEntity.Type.SOLD_MARKET_SCROLLS).Save();
				}
				MessageCenter.Post(new Message(type), profile);
			}
		}
	}
}
