/*
 * Records a completed sale. The factory builds a transaction from the offer and buyer, including
 * the fee, and this class saves it through the transaction DAO. The deal post-processor calls it
 * before deleting the offer.
 */
using com.valralor.commons.ioc.container;
using com.valralor.commons.system;
using JetBrains.Annotations;
using platform.model.entity;
using platform.model.entity.marketplace;
using platform.service.marketplace.deal;

namespace platform.service.marketplace.history
{
	public class MarketplaceTransactionLogger
	{
		[NotNull]
		private readonly Dao<MarketplaceTransaction, long?> transactionDao;
		[NotNull]
		private readonly MarketplaceTransactionFactory transactionFactory;

		public MarketplaceTransactionLogger([NotNull] Dao<MarketplaceTransaction, long?> transactionDao, [NotNull] MarketplaceTransactionFactory transactionFactory) {
			this.transactionDao = transactionDao;
			this.transactionFactory = transactionFactory;
		}

		public void LogTransaction([NotNull]MarketplaceOfferEntity offer,[NotNull]Profile buyer) {
			ObjectHelper.VerifyNotNull("Offer", offer);
			ObjectHelper.VerifyNotNull("Buyer", buyer);
			MarketplaceTransaction transaction = transactionFactory.CreateTransactionLogEntry(offer, buyer);
			// Saves only; MarketplaceService commits after the whole deal.
			transactionDao.Save(transaction);
		}
	}
}
