/*
 * Facade for the marketplace. Read calls pass straight through to the finders. MakeDeal,
 * CreateOffer, CancelOffer and Claim run under one shared lock, delegate to a collaborator and
 * then call Dao.Commit. Because the lock object is static, those four operations are serialised
 * across every instance in the process, so two purchases cannot interleave their checks and
 * transfers. The buyer's gold is taken during MakeDeal by the deal processor, and the seller
 * receives gold only later, through Claim.
 */
using System.Collections.Generic;
using com.valralor.commons.ioc.container;
using com.valralor.commons.system;
using java.lang;
using JetBrains.Annotations;
using platform.bootstrapper;
using platform.model.entity;
using platform.model.entity.marketplace;
using platform.service.achievement;
using platform.service.gold;
using platform.service.marketplace.deal;
using platform.service.marketplace.history;
using platform.service.marketplace.offer;
using platform.util;

namespace platform.service.marketplace
{
	public class MarketplaceService
	{
		/// <summary>
		/// Static, so the lock is shared by all MarketplaceService instances, not only the one the
		/// container hands out.
		/// </summary>
		private static readonly object LOCK = new object();

		[NotNull]
		private readonly MarketplaceOfferFinder offerFinder;
		[NotNull]
		private readonly MarketplaceOfferCreator marketplaceOfferCreator;
		[NotNull]
		private readonly LowestPriceOfferFinder lowestPriceOfferFinder;
		[NotNull]
		private readonly MarketplaceDealMaker dealMaker;
		[NotNull]
		private readonly MarketplaceOfferCanceler offerCanceler;
		[NotNull]
		private readonly MarketplaceTransactionFinder transactionFinder;
		[NotNull]
		private readonly GoldTransferer goldTransferer;
		[NotNull]
		private readonly GoldTransferFeeCalculator feeCalculator;

		public MarketplaceService([NotNull] MarketplaceOfferFinder offerFinder, [NotNull] LowestPriceOfferFinder lowestPriceOfferFinder, [NotNull] MarketplaceDealMaker dealMaker, [NotNull] MarketplaceOfferCreator offerCreator, [NotNull] MarketplaceOfferCanceler offerCanceler, [NotNull] MarketplaceTransactionFinder transactionFinder, [NotNull] GoldTransferer goldTransferer, [NotNull] GoldTransferFeeCalculator feeCalculator) {
			this.offerFinder = offerFinder;
			this.offerCanceler = offerCanceler;
			this.marketplaceOfferCreator = offerCreator;
			this.lowestPriceOfferFinder = lowestPriceOfferFinder;
			this.dealMaker = dealMaker;
			this.transactionFinder = transactionFinder;
			this.goldTransferer = goldTransferer;
			this.feeCalculator = feeCalculator;
		}

		/// <summary>
		/// cardLevel may be null and is passed through unchanged to the finder.
		/// </summary>
		[CanBeNull]
		public MarketplaceOfferEntity GetLowestPriceOfferFor([NotNull]short? cardTypeId, sbyte? cardLevel) {
			ObjectHelper.VerifyNotNull("Card type id", cardTypeId);
			return lowestPriceOfferFinder.FindOfferWithLowestPrice(cardTypeId, cardLevel);
		}

		/// <summary>
		/// Same lookup, with the requesting profile passed to the finder as well.
		/// </summary>
		[CanBeNull]
		public MarketplaceOfferEntity GetLowestPriceOfferFor([NotNull]short? cardTypeId, sbyte? level, [NotNull]Profile profile) {
			ObjectHelper.VerifyNotNull("Card type id", cardTypeId);
			ObjectHelper.VerifyNotNull("Profile", profile);
			return lowestPriceOfferFinder.FindOfferWithLowestPrice(cardTypeId, level, profile);
		}

		/// <summary>
		/// Validation, gold and ownership transfer, and transaction logging all happen inside the
		/// lock, followed by one commit. If any step throws, Commit is not reached.
		/// </summary>
		public void MakeDeal([NotNull]long? offerId, [NotNull]Profile profile) {
			lock (LOCK) {
				ObjectHelper.VerifyNotNull("Offer id", offerId);
				ObjectHelper.VerifyNotNull("Profile", profile);
				dealMaker.MakeDeal(offerId, profile);
				Dao.Commit();
			}
		}

		/// <summary>
		/// price is nullable only so it can be checked; its Value is unwrapped after VerifyNotNull.
		/// </summary>
		[NotNull]
		public MarketplaceOfferEntity CreateOffer([NotNull]long? cardId, [NotNull]Profile profile, [NotNull]int? price) {
			lock (LOCK) {
				ObjectHelper.VerifyNotNull("Card id", cardId);
				ObjectHelper.VerifyNotNull("Profile", profile);
				ObjectHelper.VerifyNotNull("Price", price);
				var offer = marketplaceOfferCreator.CreateMarketplaceOffer(cardId, profile, price.Value);
				// Commits the card's ownership change and the new offer together.
				Dao.Commit();
				return offer;
			}
		}

		/// <summary>
		/// Ownership and permission rules for cancelling are left to the canceler; this method only
		/// serialises the call and commits.
		/// </summary>
		public void CancelOffer([NotNull]long? offerId, [NotNull]Profile profile) {
			lock (LOCK) {
				ObjectHelper.VerifyNotNull("Offer id", offerId);
				ObjectHelper.VerifyNotNull("Profile", profile);
				offerCanceler.CancelOffer(offerId, profile);
				Dao.Commit();
			}
		}

		/// <summary>
		/// Offers belonging to the profile, as returned by the finder.
		/// </summary>
		[NotNull]
		public List<MarketplaceOfferEntity> GetOffers([NotNull]Profile profile) {
			ObjectHelper.VerifyNotNull("Profile", profile);
			return offerFinder.FindForProfile(profile);
		}

		[NotNull]
		public static MarketplaceService Get() {
			// Resolves the component from the server container; with its CACHE registration this
			// is the shared instance.
			return ServerContainer.GetContainer().GetComponent<MarketplaceService>();
		}

		/// <summary>
		/// A null level selects the all-levels query; otherwise the level-specific one is used.
		/// </summary>
		[NotNull]
		public List<MarketplaceTypeAvailability> GetAvailableTypes([NotNull]Profile profile, sbyte? level) {
			ObjectHelper.VerifyNotNull("Profile", profile);
			if(!level.HasValue){
				return offerFinder.FindAvailable(profile);
			}
			return offerFinder.FindAvailableForLevel(profile, level);
		}

		/// <summary>
		/// Counts matching offers by loading them and taking the list size.
		/// </summary>
		public int GetCopiesForSale(short? cardTypeId, sbyte? cardLevel) {
			ObjectHelper.VerifyNotNull("Card type id", cardTypeId);
			var offers = offerFinder.FindForCardTypeAndLevel(cardTypeId, cardLevel);
			return offers.Count;
		}

		[NotNull]
		public List<MarketplaceTransaction> GetSold([NotNull]Profile profile) {
			ObjectHelper.VerifyNotNull("Profile", profile);
			return transactionFinder.FindForSeller(profile);
		}

		/// <summary>
		/// transactionId is not null-checked here. It goes straight into the seller-scoped query,
		/// so an id belonging to another seller is reported as not found.
		/// </summary>
		public void Claim([NotNull]Profile seller, long? transactionId) {
			lock (LOCK) {
				ObjectHelper.VerifyNotNull("Profile", seller);
				var transaction = transactionFinder.FindForSeller(seller, transactionId);
				if(transaction == null){
					throw new System.ArgumentException("Could not find deal to claim.");
				}
				// Rejects a second claim so the seller is not paid twice for one sale.
				if(transaction.IsClaimed()){
					throw new IllegalActionException("The transaction has already been claimed.");
				}
				transaction.Claim();
				// Reading Value throws if the transaction has no sell price.
				int sellPrice = transaction.GetSellPrice().Value;
				// The seller is credited with the sell price, and the fee is recomputed from that
				// price. For example, a sale at 1000 passes 1000 and CalculateFee(1000) to
				// AddAmount.
				goldTransferer.AddAmount(seller, sellPrice, feeCalculator.CalculateFee(sellPrice));
				Achievements.SellBlackMarket.Unlock(seller);
				// Commits the claimed flag and the gold change together.
				Dao.Commit();
			}
		}
	}
}
