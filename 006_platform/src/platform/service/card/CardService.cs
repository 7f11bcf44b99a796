/*
 * Reads and saves cards through an injected Dao, and checks whether removing cards would leave a
 * profile's decks short. CheckDependencies counts the card types the profile still owns after a
 * removal and compares them with each deck's type counts. CheckCardDependencies feeds it both the
 * cards to remove and those already removed, then keeps only the shortages of types being removed
 * now.
 */
using System.Collections.Generic;
using com.google.common.collect;
using com.valralor.commons.system;
using platform.model.entity;
using platform.model.entity.card;
using platform.model.entity.deck;

namespace platform.service.card
{
    public class CardService
    {
        private readonly Dao<Card, long?> cardDao;

        public CardService(Dao<Card, long?> cardDao)
        {
            this.cardDao = cardDao;
        }

        public Card GetById(long? cardId)
        {
            ObjectHelper.VerifyNotNull("Card id", cardId);

            return cardDao.FindById(cardId);
        }

        /// <summary>
        /// Sets the new owner id and marks the card tradable before the single save, so the stored
        /// row carries both changes.
        /// </summary>
        public void ChangeOwner(Card card, int newOwnerId)
        {
            ObjectHelper.VerifyNotNull("Card", card);

            card.SetOwner(newOwnerId);
            card.tradable = true;
            cardDao.Save(card);
        }

        public static List<CardDependency> CheckCardDependencies(Profile profile, ICollection<Card> toRemove, ICollection<Card> alreadyRemoved)
        {
            // Cards already removed count as gone too, so the remaining counts reflect both lists.
            List<Card> changedCardPoorFirst = new List<Card>(toRemove);
            changedCardPoorFirst.AddRange(alreadyRemoved);
            List<CardDependency> deps = CheckDependencies(profile, changedCardPoorFirst);
            HashMultiset<short?> toRemoveTypes = GetTypeHistogram(toRemove);
            // Drops any shortage whose type is not among toRemove, so a deck short only because of
            // earlier removals is not reported here.
            deps.RemoveAll(dep => !toRemoveTypes.Contains(dep.cardTypeId));
            return deps;
        }

        public static List<CardDependency> CheckDependencies(Profile profile, List<Card> toRemove)
        {
            // the profile's cards that remain after the removal
            List<Card> filteredCards = Card.FindByOwner(profile);
            filteredCards.RemoveAll(c => toRemove.Contains(c));
            HashMultiset<short?> changedTypes = GetTypeHistogram(filteredCards);

            // find all decks of the profile
            List<DeckEntity> getDecks = DeckEntity.FindFor(profile);

            // check all of the dependent decks to make sure they still have enough of the same card type
            HashMultimap<short?, string> deps = HashMultimap<short?, string>.Create();
            foreach (DeckEntity deck in getDecks)
            {
                HashMultiset<short?> types = GetTypeHistogram(deck.GetCards());
                foreach (Multiset.Entry<short?> entry in types.EntrySet())
                {
                    // Example: the profile keeps 1 card of type 5 and a deck holds 2 of type 5;
                    // since 1 < 2, type 5 is recorded against that deck's name.
                    if (changedTypes.Count(entry.GetElement()) < entry.GetCount())
                    {
                        deps.Put(entry.GetElement(), deck.Name());
                    }
                }
            }
            List<CardDependency> dependencies = new List<CardDependency>();
            // Builds one CardDependency per short type, carrying every deck short of it; the
            // multimap keeps each deck name once per type.
            foreach (short? cardTypeId in deps.KeySet())
            {
                dependencies.Add(new CardDependency(cardTypeId, deps.Get(cardTypeId)));
            }
            return dependencies;
        }

        private static HashMultiset<short?> GetTypeHistogram(ICollection<Card> cards)
        {
            HashMultiset<short?> result = HashMultiset<short?>.Create();
            foreach (Card card in cards)
            {
                result.Add(card.type.Id());
            }
            return result;
        }
    }
}
