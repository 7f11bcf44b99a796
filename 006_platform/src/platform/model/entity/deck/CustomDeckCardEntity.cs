/*
 * Stores and reads the join rows that link a custom deck to its cards, one row per deck and card
 * pair, keyed by both ids together. The static constructor registers two named queries with
 * NamedQueries, and it runs before any static method of the class does. One query deletes every
 * row of a deck, and the other loads the Card objects a deck points at. Save writes one row per
 * card id. FindCards and DeleteFor run those queries with the deck id as positional parameter 1,
 * and CustomDeckCardId gives the two-part key its equality and hash.
 */
using java.util;
using javax.persistence;
using org.hibernate.annotations;
using platform.model;
using platform.model.entity.card;
using JavaHashCode = System.Int32;
using System;
using System.Collections.Generic;
using System.Linq;

namespace platform.model.entity.deck
{
    [Entity]
    [Table("custom_deck_cards")]
    [IdClass(typeof(CustomDeckCardId))]
    [NamedQuery("CustomDeckCardEntity.deleteFor", "DELETE FROM CustomDeckCardEntity c WHERE c.customDeckId=?")]
    [NamedQuery("CustomDeckCardEntity.findCards", "SELECT c FROM Card c, CustomDeckCardEntity cdc WHERE cdc.customDeckId=? AND c.id=cdc.cardId")]
    public class CustomDeckCardEntity : BaseEntity<long?>
    {
        private static Dao<CustomDeckCardEntity, long?> dao = new Dao<CustomDeckCardEntity, long?>();

        [Id]
        [Column("custom_deck_id")]
        public long? customDeckId;

        [Id]
        [Column("card_id")]
        public long? cardId;

        static CustomDeckCardEntity()
        {
            NamedQueries.RegisterUpdate("CustomDeckCardEntity.deleteFor", (em, p) =>
                {
                    // p[1] is the value bound with SetParameter(1, ...), the deck id that fills
                    // the query's single "?".
                    return em.Query<CustomDeckCardEntity>().Where(r => Sql.Eq(r["customDeckId"], p[1])).Delete();
                });
            NamedQueries.Register("CustomDeckCardEntity.findCards", (em, p) =>
                {
                    var cards = new List<object>();
                    // Each row's card is looked up one at a time, and rows whose card no longer
                    // exists are skipped, so the result can hold fewer cards than the deck has
                    // rows.
                    foreach (var row in em.Query<CustomDeckCardEntity>().Where(r => Sql.Eq(r["customDeckId"], p[1])).Rows())
                    {
                        var card = em.Find<Card>(row.Long("cardId"));
                        if (card != null)
                            cards.Add(card);
                    }
                    return cards;
                });
        }

        /// <summary>
        /// Each id becomes its own saved row; passing the same id twice asks the dao to save the
        /// same two-part key twice.
        /// </summary>
        public static void Save(CustomDeckEntity deck, List<long?> cardIds)
        {
            foreach (var id in cardIds)
            {
                var cd = new CustomDeckCardEntity(deck.Id(), id);
                cd.Save();
            }
        }

        public static List<Card> FindCards(long? customDeckId)
        {
            return Dao.EntityManager().CreateNamedQuery<Card>("CustomDeckCardEntity.findCards").SetParameter(1, customDeckId).GetResultList();
        }
        public static void DeleteFor(long? deckId)
        {
            dao.ExecuteNamedQuery("CustomDeckCardEntity.deleteFor",deckId);
        }
        public CustomDeckCardEntity()
        {
            // hibernate needs a default constructor
        }

        public CustomDeckCardEntity(long? customDeckId, long? cardId)
        {
            this.customDeckId = customDeckId;
            this.cardId = cardId;
        }

        /// <summary>
        /// Only the deck half of the key is returned, so rows of one deck share this value.
        /// </summary>
        public override long? Id()
        {
            return customDeckId;
        }

        public CustomDeckCardEntity Save()
        {
            return dao.Save(this);
        }

        public void Delete()
        {
            dao.Delete(this);
        }
    }

    [Embeddable]
    public class CustomDeckCardId
        : IJavaHashCode
    {
        internal long? customDeckId;
        internal long? cardId;

        public override bool Equals(object obj)
        {
            if (!(obj is CustomDeckCardId))
                return false;
            var o = (CustomDeckCardId)obj;
            // Nullable Equals treats two missing ids as equal, so keys with the same nulls match.
            return customDeckId.Equals(o.customDeckId) && cardId.Equals(o.cardId);
        }

        public override int GetHashCode()
        {
            return JavaHashCode();
        }
        public JavaHashCode JavaHashCode()
        {
            var prime = 83;
            var result = 7;
            // A missing id adds 0. With part hashes a and b the result is 83*(83*7+a)+b, which is
            // 48223+83a+b, so deck hash 1 and card hash 2 give 48308.
            result = prime * result + (customDeckId.HasValue ? java.util.JavaHash.HashCode(customDeckId.Value) : 0);
            result = prime * result + (cardId.HasValue ? java.util.JavaHash.HashCode(cardId.Value) : 0);
            return result;
        }
    }
}
