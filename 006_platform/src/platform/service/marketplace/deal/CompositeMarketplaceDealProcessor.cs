/*
 * Carries out the core of a purchase. It takes the offer price from the buyer, moves the card from
 * the marketplace profile to the buyer, and records the new owner in the card's history. It also
 * clears the card's statistics and updates the buyer's achievements. The seller is not paid here;
 * that happens when the seller claims the logged transaction.
 */
using com.valralor.commons.ioc.container;
using com.valralor.commons.system;
using java.lang;
using JetBrains.Annotations;
using platform.model.entity;
using platform.model.entity.card;
using platform.model.entity.marketplace;
using platform.service.achievement;
using platform.service.card;
using platform.service.gold;
using platform.service.profile;

namespace platform.service.marketplace.deal
{
	public class CompositeMarketplaceDealProcessor : MarketplaceDealProcessor
	{
		[NotNull]
		private readonly ProfileService profileService;
		[NotNull]
		private readonly CardService cardService;
		[NotNull]
		private readonly GoldTransferer goldTransferer;
		[NotNull]
		private readonly CardHistoryLogger historyLogger;
		[NotNull]
		private readonly CardStatisticsService cardStatisticsService;
		[NotNull]
		private readonly GoldTransferFeeCalculator feeCalculator;

		public CompositeMarketplaceDealProcessor([NotNull] ProfileService profileService, [NotNull] CardService cardService, [NotNull] GoldTransferer goldTransferer, [NotNull] GoldTransferFeeCalculator feeCalculator, [NotNull] CardHistoryLogger historyLogger, [NotNull] CardStatisticsService cardStatisticsService) {
			this.profileService = profileService;
			this.cardService = cardService;
			this.goldTransferer = goldTransferer;
			this.feeCalculator = feeCalculator;
			this.historyLogger = historyLogger;
			this.cardStatisticsService = cardStatisticsService;
		}

		public void ProcessDeal([NotNull]MarketplaceOfferEntity offer, [NotNull]Profile buyer) {
			Card card = offer.GetCard();
			// Gold is taken first. The buyer validator has already checked the balance, under the
			// service lock held by the caller.
			goldTransferer.SubtractAmount(buyer, offer.GetPrice());
			// The profile id is cast to int for ChangeOwner.
			cardService.ChangeOwner(card, (int)buyer.Id());
			historyLogger.LogToOwnerHistory(card, buyer);
			// Cleared so the card does not carry its earlier statistics over to the buyer.
			cardStatisticsService.ClearStats(card);
			Achievements.AddedCard(buyer);
			Achievements.BuyBlackMarket.Unlock(buyer);
		}
	}
}
