/*
 * Builds the transaction record for a completed sale. It stores the offer, the buyer and the fee
 * computed from the offer price at the moment of sale, but does not save the record.
 */
using com.valralor.commons.system;
using JetBrains.Annotations;
using platform.model.entity;
using platform.model.entity.marketplace;
using platform.service.gold;

namespace platform.service.marketplace.history
{
	public class MarketplaceTransactionFactory
	{
		[NotNull]
		private readonly GoldTransferFeeCalculator feeCalculator;

		public MarketplaceTransactionFactory([NotNull]GoldTransferFeeCalculator feeCalculator) {
			this.feeCalculator = feeCalculator;
		}

		[NotNull]
		public MarketplaceTransaction CreateTransactionLogEntry([NotNull]MarketplaceOfferEntity offer, [NotNull]Profile buyer) {
			ObjectHelper.VerifyNotNull("Offer", offer);
			ObjectHelper.VerifyNotNull("Buyer", buyer);
			return new MarketplaceTransaction(offer, buyer, feeCalculator.CalculateFee(offer.GetPrice()));
		}
	}
}
