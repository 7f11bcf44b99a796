/*
 * Maps the deck_cards join table between a DeckEntity and a Card, using the pair of objects as the
 * key, and answers count questions about a deck found by owner and name. The static constructor
 * registers the two count queries as lambdas over CardsOfDeck. That helper keeps only the rows
 * whose deck matches the owner and name and whose card type has available set. CountCardsInDeck
 * and HasTooManySameCards bind the named parameters owner, deckName and limit and read the
 * results. DeckCardId supplies equality and a hash from the deck and card ids.
 */
using java.lang;
using java.util;
using javax.persistence;
using org.hibernate.annotations;
using platform.model;
using platform.model.entity.card;
using System;
using System.Collections.Generic;
using System.Linq;
using JavaHashCode = System.Int32;

namespace platform.model.entity.deck
{
    [Entity]
    [Table("deck_cards")]
    [IdClass(typeof(DeckCard.DeckCardId))]
    [Cache(CacheConcurrencyStrategy.NONSTRICT_READ_WRITE, region = "Lobby")]
    [NamedQuery("DeckCard.countCards", "SELECT COUNT(dc.card) FROM DeckCard dc WHERE (dc.deck.owner, dc.deck.name) = (:owner,:deckName) AND dc.card.type.available=true")]
    [NamedQuery("DeckCard.countMaxCardsOfType", "SELECT COUNT(*) FROM DeckCard dc WHERE (dc.deck.owner, dc.deck.name) = (:owner,:deckName) AND dc.card.type.available=true GROUP BY dc.card.type HAVING COUNT(*) > :limit")]
    public class DeckCard : BaseEntity<string>
    {
        [Id]
        [ManyToOne]
        [JoinColumn("deck_id", nullable = false, updatable = false)]
        internal DeckEntity deck;

        [Id]
        [ManyToOne]
        [JoinColumn("card_id", nullable = false, updatable = false)]
        internal Card card;

        static DeckCard()
        {
            NamedQueries.Register("DeckCard.countCards", (em, p) =>
                {
                    // The count is wrapped in a one-element array so GetSingleResult in
                    // CountCardsInDeck can return it.
                    return new long[] { CardsOfDeck(em, p["owner"], p["deckName"]).Count() };
                });
            NamedQueries.Register("DeckCard.countMaxCardsOfType", (em, p) =>
                {
                    // Rows are grouped by card type, not by card. For example, with limit 3, a
                    // deck holding four cards of type 7 and two of type 9 yields one group, giving
                    // the result list [4].
                    return CardsOfDeck(em, p["owner"], p["deckName"]).GroupBy(r => r.Join("card").Long("type")).OrderBy(g => g.Key).Where(g => g.Count() > Convert.ToInt64(p["limit"])).Select(g => (object)g.LongCount()).ToList();
                });
        }

        private static IEnumerable<javax.persistence.Row> CardsOfDeck(EntityManager em, object owner, object deckName)
        {
            return em.Query<DeckCard>().Where(
                r =>
                {
                    var deck = r.Join("deck");
                    // The card and its type are joined only after the deck matches, and a deck
                    // with the wrong owner or name gives false at once.
                    if (Sql.Eq(deck["owner"], owner) &&
                        Sql.Eq(deck["name"], deckName))
                    {
                        var card = r.Join("card");
                        var type = card.Join("type");
                        return type.Bool("available");
                    }
                    return false;
                }).Rows();
        }

        public static void DeleteFromDecks(Card card)
        {
            Dao.EntityManager();
        }

        public static void DeleteAllFor(Profile p)
        {
            Dao.EntityManager();
        }

        /// <summary>
        /// Lists one deck id per row holding the card.
        /// </summary>
        public static List<long?> FindDeckIdsForCard(Card card)
        {
            return Dao.EntityManager().Query<DeckCard>().Where(r => Sql.Eq(r["card"], card)).Select(r => (long?)r.Long("deck"));
        }

        public static List<DeckEntity> FindDecksFromCardIds(ICollection<long> cardIds)
        {
            // An empty id set returns an empty list without any query.
            if (cardIds.Count == 0)
                return new List<DeckEntity>(); // performance hack (avoid hitting the DB with queries with empty IN clauses)
            var em = Dao.EntityManager();
            // One deck is found per matching row, so a deck holding two of the ids appears twice
            // in the list.
            return em.Query<DeckCard>().Where(r => Sql.In(r["card"], cardIds)).Select(r => em.Find<DeckEntity>(r.Long("deck")));
        }

        public static long? CountCardsInDeck(Profile owner, string deckName)
        {
            return Dao.EntityManager().CreateNamedQuery<long>("DeckCard.countCards")
              .SetParameter("owner", owner.Id())
              .SetParameter("deckName", deckName)
              .GetSingleResult();
        }
        /// <summary>
        /// SetMaxResults(1) is enough because any surviving group means some card type is over the
        /// limit.
        /// </summary>
        public static bool HasTooManySameCards(Profile owner, string deckName, long limit)
        {
            var results = Dao.EntityManager().CreateNamedQuery<long>("DeckCard.countMaxCardsOfType")
               .SetParameter("owner", owner.Id())
               .SetParameter("deckName", deckName)
               .SetParameter("limit", limit)
               .SetMaxResults(1)
                .GetResultList();
            return results.Count > 0;
        }

        public DeckCard()
        {
        } // Hibernate constructor

        internal DeckCard(DeckEntity deck, Card card)
        {
            this.deck = deck;
            this.card = card;
        }

        public override string Id()
        {
            // Joins the two ids with a comma, so deck 12 and card 345 give "12,345".
            return JString.ValueOf(deck.Id()) + "," + JString.ValueOf(card.Id());
        }

        public class DeckCardId
        {
            internal DeckEntity deck;
            internal Card card;

            public override bool Equals(System.Object obj)
            {
                return obj is DeckCardId && Equals((DeckCardId)obj);
            }
            public bool Equals(DeckCardId o)
            {
                return deck.Id().Equals(o.deck.Id()) && card.Id().Equals(o.card.Id());
            }

            public override int GetHashCode()
            {
                // XOR of the two hashes gives the same value when the deck and card hashes are
                // swapped.
                return deck.JavaHashCode() ^ card.JavaHashCode();
            }
        }
    }
}
