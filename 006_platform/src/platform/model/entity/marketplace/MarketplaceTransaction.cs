/*
 * Records a finished sale as a row of its own, built from the offer and buyer at the moment of
 * purchase, and lets the seller's lookups find it. The card is kept as its id, type and level
 * rather than a reference to the card row, and the claimed flag stays false until Claim sets it.
 * The two named queries are registered in the static constructor with parameters numbered from 1.
 */
using java.util;
using javax.persistence;
using platform.model.entity.card;

namespace platform.model.entity.marketplace
{
    /// <summary>
    /// One completed marketplace sale, kept so the seller can see it and claim the gold. The price
    /// is the full price the buyer paid; the fee is taken from it when the seller claims.
    /// </summary>
    [Entity]
    [Table("marketplace_transactions")]
    [NamedQuery("MarketplaceTransaction.bySeller", "SELECT t FROM MarketplaceTransaction t WHERE t.sellerId=? ORDER BY t.id DESC")]
    [NamedQuery("MarketplaceTransaction.bySellerTransaction", "SELECT t FROM MarketplaceTransaction t WHERE t.sellerId=? AND t.id=?")]
    public class MarketplaceTransaction : BaseEntity<long?>
    {
        [Id]
        [GeneratedValue]
        internal long? id;

        [Column("seller_id", nullable = false)]
        private int? sellerId;

        [Column("buyer_id", nullable = false)]
        private int? buyerId;

        [Column("card_id", nullable = false)]
        private long? cardId;

        [ManyToOne(optional = false)]
        [JoinColumn("card_type_id", nullable = false)]
        private CardType cardType;

        private sbyte? level;

        [Column("sell_price")]
        private int? sellPrice;

        private int? fee;

        private bool claimed;

        [Temporal(TemporalType.TIMESTAMP)]
        private Calendar ts;

        static MarketplaceTransaction()
        {
            // All of a seller's sales, highest id first.
            NamedQueries.Register("MarketplaceTransaction.bySeller", (em, p) => em.Query<MarketplaceTransaction>()
                .Where(r => Sql.Eq(r["sellerId"], p[1])).OrderByDesc("id").GetResultList());
            // Matching on the seller as well as the id means a transaction is only found by the
            // seller it belongs to; the id being the key, the list holds at most one.
            NamedQueries.Register("MarketplaceTransaction.bySellerTransaction", (em, p) => em.Query<MarketplaceTransaction>()
                .Where(r => Sql.Eq(r["sellerId"], p[1]) && Sql.Eq(r["id"], p[2])).GetResultList());
        }

        public MarketplaceTransaction()
        {
        }

        /// <summary>
        /// The fee is supplied by the caller and stored as given; sellPrice is the offer's price in
        /// full.
        /// </summary>
        public MarketplaceTransaction(MarketplaceOfferEntity offer, Profile buyer, int fee)
        {
            Card card = offer.GetCard();
            this.sellerId = offer.GetSellerId();
            this.buyerId = buyer.Id();
            this.cardId = card.Id();
            this.cardType = card.type;
            this.level = card.level;
            this.sellPrice = offer.GetPrice();
            this.fee = fee;
            // The timestamp is the current time when the object is built, not when it is saved.
            this.ts = Calendar.GetInstance();
        }

        public override long? Id()
        {
            return id;
        }

        public CardType GetCardType()
        {
            return cardType;
        }

        public sbyte? GetLevel()
        {
            return level;
        }

        public int? GetSellPrice()
        {
            return sellPrice;
        }

        public int? GetFee()
        {
            return fee;
        }

        public long? GetCardId()
        {
            return cardId;
        }

        public bool IsClaimed()
        {
            return claimed;
        }

        /// <summary>
        /// Marks the gold as paid out; the change is written when the transaction commits.
        /// </summary>
        public void Claim()
        {
            claimed = true;
        }
    }
}
