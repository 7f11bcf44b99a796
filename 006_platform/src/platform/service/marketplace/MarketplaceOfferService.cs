/*
 * Persists marketplace offers. CreateOffer builds an entity through the offer factory and returns
 * what the DAO saves. Delete removes an offer. MarketplaceService calls Dao.Commit after the
 * operations that reach these methods.
 */
using com.valralor.commons.system;
using java.lang;
using JetBrains.Annotations;
using platform.model.entity;
using platform.model.entity.card;
using platform.model.entity.marketplace;
using platform.service.marketplace.offer;

namespace platform.service.marketplace
{
	public class MarketplaceOfferService
	{
		[NotNull]
		private readonly Dao<MarketplaceOfferEntity,long?> offerDao;
		[NotNull]
		private readonly MarketplaceOfferFactory offerFactory;

		public MarketplaceOfferService([NotNull] Dao<MarketplaceOfferEntity,long?> offerDao, [NotNull] MarketplaceOfferFactory offerFactory) {
			
			this.offerDao = offerDao;
			this.offerFactory = offerFactory;
		}

		public void Delete([NotNull]MarketplaceOfferEntity offer) {
			ObjectHelper.VerifyNotNull("Offer", offer);
			offerDao.Delete(offer);
		}

		public MarketplaceOfferEntity CreateOffer([NotNull]Card card, [NotNull]Profile seller, int price) {
			ObjectHelper.VerifyNotNull("Card", card);
			ObjectHelper.VerifyNotNull("Seller", seller);
			var offer = offerFactory.CreateOffer(card, seller, price);
			// Returns the DAO's result rather than the factory's object, so callers get the saved
			// entity.
			return offerDao.Save(offer);
		}
	}
}
