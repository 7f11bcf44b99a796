/*
 * Persists one marketplace offer and answers the lookups for offers still standing. Each JPQL
 * named query is also registered in the static constructor as a row filter, with parameters
 * numbered from 1 as in the JPQL. Every filter ends with NotExpired, which admits a row whose
 * expiry is null or later than the time passed last. The seller is kept as an id rather than a
 * loaded profile, and IsExpired applies the same cutoff in memory against the database clock, so
 * an offer whose expiry equals now counts as expired in both.
 */
using java.util;
using javax.persistence;
using platform.model.entity.card;
using platform.util;

namespace platform.model.entity.marketplace
{
    /// <summary>
    /// A card put up for sale on the marketplace. While the offer stands the card belongs to the
    /// @marketplace profile; the seller is kept here so the card can go back or the gold can reach
    /// him. An offer with no expiry time never expires.
    /// </summary>
    [Entity]
    [Table("marketplace_offers")]
    [NamedQuery("MarketplaceOfferEntity.nonExpiredForProfile", "SELECT o FROM MarketplaceOfferEntity o WHERE o.sellerId=? AND (o.expiresAt IS NULL OR o.expiresAt > ?)")]
    [NamedQuery("MarketplaceOfferEntity.nonExpiredByCard", "SELECT o FROM MarketplaceOfferEntity o WHERE o.card=? AND (o.expiresAt IS NULL OR o.expiresAt > ?)")]
    [NamedQuery("MarketplaceOfferEntity.nonExpiredByCardTypeNotProfile", "SELECT o FROM MarketplaceOfferEntity o WHERE o.card.type.id=? AND o.sellerId<>? AND (o.expiresAt IS NULL OR o.expiresAt > ?)")]
    [NamedQuery("MarketplaceOfferEntity.nonExpiredByCardTypeAndLevelNotProfile", "SELECT o FROM MarketplaceOfferEntity o WHERE o.card.type.id=? AND o.card.level=? AND o.sellerId<>? AND (o.expiresAt IS NULL OR o.expiresAt > ?)")]
    [NamedQuery("MarketplaceOfferEntity.nonExpiredByCardType", "SELECT o FROM MarketplaceOfferEntity o WHERE o.card.type.id=? AND (o.expiresAt IS NULL OR o.expiresAt > ?)")]
    [NamedQuery("MarketplaceOfferEntity.nonExpiredByCardTypeLevel", "SELECT o FROM MarketplaceOfferEntity o WHERE o.card.type.id=? AND o.card.level=? AND (o.expiresAt IS NULL OR o.expiresAt > ?)")]
    public class MarketplaceOfferEntity : BaseEntity<long?>
    {
        [Id]
        [GeneratedValue]
        internal long? id;

        [ManyToOne(optional = false)]
        [JoinColumn("card_id", nullable = false)]
        private Card card;

        [Column("seller_id", nullable = false)]
        private int? sellerId;

        private int price;

        [Temporal(TemporalType.TIMESTAMP)]
        [Column("expires_at")]
        private Date expiresAt;

        /// <summary>
        /// Each query takes the current time as its last parameter and keeps offers without an
        /// expiry time or expiring after it, in id order.
        /// </summary>
        static MarketplaceOfferEntity()
        {
            NamedQueries.Register("MarketplaceOfferEntity.nonExpiredForProfile", (em, p) => em.Query<MarketplaceOfferEntity>()
                .Where(r => Sql.Eq(r["sellerId"], p[1]) && NotExpired(r, p[2])).GetResultList());
            // This one is given a Card and matches on its id, since the card column holds the
            // card's key.
            NamedQueries.Register("MarketplaceOfferEntity.nonExpiredByCard", (em, p) => em.Query<MarketplaceOfferEntity>()
                .Where(r => Sql.Eq(r["card"], ((Card) p[1]).Id()) && NotExpired(r, p[2])).GetResultList());
            // Type matching reaches through the card relation; the NotProfile variants also drop
            // the given seller's own offers, so offers by that seller are left out of the result.
            NamedQueries.Register("MarketplaceOfferEntity.nonExpiredByCardTypeNotProfile", (em, p) => em.Query<MarketplaceOfferEntity>()
                .Where(r => Sql.Eq(r.Join("card")["type"], p[1]) && Sql.Ne(r["sellerId"], p[2]) && NotExpired(r, p[3])).GetResultList());
            NamedQueries.Register("MarketplaceOfferEntity.nonExpiredByCardTypeAndLevelNotProfile", (em, p) => em.Query<MarketplaceOfferEntity>()
                .Where(r => Sql.Eq(r.Join("card")["type"], p[1]) && Sql.Eq(r.Join("card")["level"], p[2]) && Sql.Ne(r["sellerId"], p[3]) && NotExpired(r, p[4])).GetResultList());
            NamedQueries.Register("MarketplaceOfferEntity.nonExpiredByCardType", (em, p) => em.Query<MarketplaceOfferEntity>()
                .Where(r => Sql.Eq(r.Join("card")["type"], p[1]) && NotExpired(r, p[2])).GetResultList());
            NamedQueries.Register("MarketplaceOfferEntity.nonExpiredByCardTypeLevel", (em, p) => em.Query<MarketplaceOfferEntity>()
                .Where(r => Sql.Eq(r.Join("card")["type"], p[1]) && Sql.Eq(r.Join("card")["level"], p[2]) && NotExpired(r, p[3])).GetResultList());
        }

        /// <summary>
        /// Strictly later: an expiry equal to now is already past, as in IsExpired.
        /// </summary>
        private static bool NotExpired(Row r, object now)
        {
            return r["expiresAt"] == null || Sql.Gt(r["expiresAt"], now);
        }

        /// <summary>
        /// Parameterless constructor used by the persistence layer when loading rows.
        /// </summary>
        public MarketplaceOfferEntity()
        {
        }

        /// <summary>
        /// Sets no expiry time, so an offer made here passes every NotExpired filter.
        /// </summary>
        public MarketplaceOfferEntity(Card card, Profile seller, int price)
        {
            this.card = card;
            // Only the seller's id is stored; the profile itself is not kept.
            this.sellerId = seller.Id();
            this.price = price;
        }

        public override long? Id()
        {
            return id;
        }

        public Card GetCard()
        {
            return card;
        }

        public int? GetSellerId()
        {
            return sellerId;
        }

        public int GetPrice()
        {
            return price;
        }

        public bool IsExpired()
        {
            // A null expiry is never expired; otherwise the expiry's millisecond time is compared
            // with Time.DatabaseNow(), and equality counts as expired.
            return expiresAt != null && expiresAt.GetTime() <= Time.DatabaseNow();
        }
    }
}
