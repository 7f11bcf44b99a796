using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay
{
    public sealed class Deck
    {
        private readonly List<Card> cards;
        private readonly long id;
        private readonly List<ResourceType> resources;

        // The distinct card types in this deck, in the order Java's HashMap yields its keys.
        private List<CardType> cardTypes;

        public Deck(IEnumerable<Card> cards, long id = 0)
        {
            // The incoming cards are copied into a new list, so later changes to the caller's
            // collection do not reach the deck. Changes made through GetCards do reach it.
            this.cards = new List<Card>(cards);
            this.id = id;
            // The resources are worked out once, from the costs the cards have now. A cost changed
            // later is not reflected in this deck.
            this.resources = ResourcesUsed(this.cards);
        }

        /// <summary>Builds the deck named by a database row.</summary>
        public Deck(DeckEntity de) : this(de.GetCards(), de.Id) { }

        /// <summary>The deck's cards, in duel order — the game's own list, not a copy.</summary>
        public List<Card> GetCards()
        {
            return cards;
        }

        /// <summary>The deck's cards' ids, in duel order.</summary>
        public List<long> GetCardIds()
        {
            return cards.Select(c => c.Id).ToList();
        }

        /// <summary>The distinct card types, in Java HashMap key order.</summary>
        public List<CardType> GetCardTypes()
        {
            // The order is computed on the first call and then cached. Cards added later through
            // GetCards leave this list out of date.
            if (cardTypes == null)
            {
                List<CardType> byInsertion = new List<CardType>();
                // The HashSet uses CardType's own equality, while Order uses reference identity.
                // The first card of each type seen decides its place in byInsertion.
                HashSet<CardType> seen = new HashSet<CardType>();
                foreach (Card card in cards)
                {
                    if (seen.Add(card.Type))
                    {
                        byInsertion.Add(card.Type);
                    }
                }
                cardTypes = JavaHashOrder.Order(byInsertion, t => t.Id);
            }
            return cardTypes;
        }

        public long Id()
        {
            return id;
        }

        /// <summary>The resource types this deck uses, in the order of ResourceTypes.All.</summary>
        public IReadOnlyList<ResourceType> GetResources()
        {
            return resources;
        }

        private static List<ResourceType> ResourcesUsed(IEnumerable<Card> cards)
        {
            Resources total = new Resources();
            foreach (Card c in cards)
            {
                total.Add(c.Cost());
            }
            // Only resources with a summed cost above 0 are listed. A deck of cards that all cost
            // nothing lists none.
            return ResourceTypes.All.Where(t => total[t] > 0).ToList();
        }
    }
}
