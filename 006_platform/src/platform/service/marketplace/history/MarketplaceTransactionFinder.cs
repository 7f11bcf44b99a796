/*
 * Looks up sale transactions for a seller, either as a list or as one record by id. Both queries
 * filter by the seller's id.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using platform.model.entity;
using platform.model.entity.marketplace;

namespace platform.service.marketplace.history
{
	public class MarketplaceTransactionFinder
	{
		[NotNull]
		private readonly Dao<MarketplaceTransaction,long?> transactionDao;

		public MarketplaceTransactionFinder([NotNull]Dao<MarketplaceTransaction,long?> transactionDao) {
			this.transactionDao = transactionDao;
		}

		[NotNull]
		public List<MarketplaceTransaction> FindForSeller([NotNull]Profile seller) {
			// Uses the entity manager directly so the list can be capped at 100 rows.
			return Dao.EntityManager().CreateNamedQuery<MarketplaceTransaction>("MarketplaceTransaction.bySeller").SetParameter(1, seller.Id())
				.SetMaxResults(100)
				.GetResultList();
		}

		[CanBeNull]
		public MarketplaceTransaction FindForSeller([NotNull]Profile seller, long? transactionId) {
			// Matches on both seller and transaction id, so an id from another seller yields no
			// record.
			return transactionDao.FindOneByNamedQuery("MarketplaceTransaction.bySellerTransaction", seller.Id(), transactionId);
		}
	}
}
