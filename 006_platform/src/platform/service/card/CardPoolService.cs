using System;
using System.Collections.Generic;
using System.Linq;
using com.google.common.collect;
using java.lang;
using java.util;
using platform.model.entity;
using platform.model.entity.card;
using platform.util;

namespace platform.service.card
{
    /// <summary>
    /// In-memory pool of the limited profile's cards, indexed by type and by id; both maps change
    /// only under the type lock.
    /// </summary>
    public class CardPoolService
    {
        private static readonly HashMultimap<short?, Card> typeToCards;
        private static readonly JavaHashMap<long?, Card> cardIdToCard;

        static CardPoolService()
        {
            typeToCards = HashMultimap<short?, Card>.Create();
            cardIdToCard = new JavaHashMap<long?, Card>();
            Profile profile = ProfileUtil.FindLimited();
            // Ensures the pool profile has cards before loading, so lookups need not create cards
            // on startup.
            CardCreationUtil.EnsureAllCards(profile, true, 20);
            List<Card> cards = Card.FindByOwner(profile);
            foreach (Card card in cards)
            {
                Register(card);
            }
        }

        private static void Register(Card card)
        {
            lock (typeof(CardPoolService))
            {
                typeToCards.Put(card.type.Id(), card);
                cardIdToCard.Put(card.Id(), card);
            }
        }

        /// <summary>
        /// This function might be used to create an unique card id pool for entities like
        /// custom decks so the card ids are not bound to the game's profiles anymore.
        /// </summary>
        /// <param name="cardTypeId">The card type of the new card.</param>
        /// <returns>A safe card belonging to the card pool profile with the right type.</returns>
        public static Card CreateCard(short? cardTypeId)
        {
            lock (typeof(CardPoolService))
            {
                Profile profile = ProfileUtil.FindLimited();
                CardType cardType = CardType.Find(cardTypeId);
                // The new card is committed before it is registered, so no id is registered unless
                // the card is saved.
                Card card = CardCreationUtil.GiveCardsAndSave(1, profile, cardType, true)[0];
                Dao.Commit();

                Register(card);

                return card;
            }
        }

        /// <summary>
        /// Returns all cards from the pool that have the given type.
        /// </summary>
        /// <returns>A collection of cards from the card pool.</returns>
        public static ICollection<Card> GetCardsForType(short? typeId)
        {
            // Returns the live multimap view, unguarded by the lock.
            return typeToCards.Get(typeId);
        }

        /// <summary>
        /// Returns all cards from the pool that are type-wise corresponding to the given type ids.
        /// </summary>
        /// <returns>A collection of cards from the card pool.</returns>
        public static List<Card> GetCardsForTypes(List<short?> cardTypeIds)
        {
            // This creates a map for the cards by type count
            HashMultiset<short?> cardTypeIdCounter = HashMultiset<short?>.Create(cardTypeIds);

            // Iterates over all cards (multi-entry so the Multiset returns it's size) and add them to the list
            List<Card> cards = new List<Card>();
            foreach (Multiset.Entry<short?> entry in cardTypeIdCounter.EntrySet())
            {
                // Repeated ids get distinct pool cards; e.g. [5,5] takes two different cards of
                // type 5.
                IEnumerator<Card> cardIt = typeToCards.Get(entry.GetElement()).GetEnumerator();
                for (int i = 0; i < entry.GetCount(); i++)
                {
                    // Throws when the pool holds fewer cards of a type than requested.
                    if (!cardIt.MoveNext()) throw new KeyNotFoundException();
                    cards.Add(cardIt.Current);
                }
            }

            return cards;
        }

        public static List<Card> GetCards(List<long?> poolCardIds)
        {
            List<Card> cards = new List<Card>();
            foreach (long? poolCardId in poolCardIds)
            {
                // Unknown ids are logged and skipped, so the output can be shorter than the input.
                Card card = cardIdToCard.Get(poolCardId);
                if (card == null)
                {
                    LogUtil.game.Warn("A custom deck has a non existing card (something went non public?): " + JString.ValueOf(poolCardId));
                    continue;
                }
                cards.Add(card);
            }
            return cards;
        }

        public static Card GetCard(long cardId)
        {
            return cardIdToCard.Get(cardId);
        }

        /// <summary>
        /// Returns pool card ids that are corresponding to the types of the given profile card ids.
        /// </summary>
        /// <param name="profileCardIds">The profile card ids whose types are looked up.</param>
        /// <returns>A list of pool card ids.</returns>
        public static List<long?> ConvertToPoolCardIds(List<long?> profileCardIds)
        {
            // Null ids are dropped before the type lookup; the output follows multiset order, not
            // input order.
            List<Card> cards = GetCardsForTypes(Card.FindCardTypes(profileCardIds.FindAll(id => id.HasValue).ConvertAll(id => id.Value))
                .Select(t => (short?)t).ToList());
            List<long?> poolCardIds = new List<long?>();
            foreach (Card card in cards)
            {
                poolCardIds.Add(card.Id());
            }
            return poolCardIds;
        }

        /// <summary>
        /// Returns the type ids of the given pool card ids in the same order.
        /// </summary>
        public static List<short?> GetCardTypeIds(List<long?> poolCardIds)
        {
            List<short?> cardTypeIds = new List<short?>();
            foreach (long? poolCardId in poolCardIds)
            {
                Card c = cardIdToCard.Get(poolCardId);
                if (c == null)
                {
                    // Unlike GetCards, any unknown id fails the whole call.
                    throw new InvalidOperationException("Trying to check card type id of a non pool card id.");
                }
                cardTypeIds.Add(c.type.Id());
            }
            return cardTypeIds;
        }
    }
}
