/*
 * Checks and summarises decks of cards. Both Validate overloads apply the same limits: at least
 * MIN_CARDS_IN_DECK cards, and at most MAX_CARDS_SAME_TYPE cards of one CardType. One overload
 * works on a stored deck through DeckCard queries; the other works on a card collection in memory.
 * GetResourcesInOrder parses a comma-separated resource string, and ResourcesUsed builds such a
 * string from card costs. ReassignCardsAndRepair takes cards out of their decks, gives them to
 * another profile, and then repairs the decks they left.
 */
using System.Collections.Generic;
using System.Linq;
using org.apache.commons.lang3;
using platform.model.entity;
using platform.model.entity.card;
using platform.model.entity.deck;

namespace platform.util {
    using Card = platform.model.entity.card.Card;
    using Resources = CallersBane.Gameplay.Resources;
    using ResourceType = CallersBane.Gameplay.ResourceType;
    using ResourceTypes = CallersBane.Gameplay.ResourceTypes;

    public class DeckUtil {
        private const long MIN_CARDS_IN_DECK = 50;
        private const long MAX_CARDS_SAME_TYPE = 3;

        /// <summary>
        /// The message texts repeat the numbers from the constants above, so changing a limit means
        /// changing its message as well.
        /// </summary>
        private const string MIN_CARDS_IN_DECK_ERROR = "Deck must have at least 50 scrolls.";
        private const string MAX_CARDS_SAME_TYPE_ERROR = "Deck can't have more than 3 scrolls of the same type.";

        public class ValidationError {
            public readonly string msg;

            public ValidationError(string msg) { this.msg = msg; }
        }

        public static ICollection<ResourceType> GetResources(string resources) {
            // Feeds the ordered list into a hash set, which drops both the order and any repeated
            // type.
            return new java.util.JavaHashSet<ResourceType>(GetResourcesInOrder(resources));
        }

        public static List<ResourceType> GetResourcesInOrder(string resources) {
            List<ResourceType> order = new List<ResourceType>();
            // A null, empty or all-blank string gives an empty list rather than an error.
            if (resources != null && java.lang.JString.Trim(resources).Length != 0) {
                foreach (string s in java.lang.JString.Split(resources, ",")) {
                    // Each piece is trimmed and upper-cased before the enum lookup, so " x , y "
                    // looks up "X" and then "Y". Input order and repeats are kept.
                    order.Add(
                        java.lang.JavaEnums.ValueOf<ResourceType>(java.lang.JString.Trim(s).ToUpperInvariant())
                    );
                }
            }
            return order;
        }

        public static string ResourcesUsed(ICollection<Card> cards) {
            int[] tot = new int[ResourceTypes.All.Length];
            foreach (Card c in cards) {
                Resources r = c.Cost();
                foreach (ResourceType rt in ResourceTypes.All)
                    tot[(int) rt] += r.Get(rt);
            }

            // Sorts types by total cost, highest first, and keeps only positive totals, so totals
            // A=5, B=0, C=7 give "C,A". OrderByDescending is stable, so equal totals keep their
            // order in ResourceTypes.All.
            var keyValuePairs = ResourceTypes.All
                .Select(rt => new KeyValuePair<ResourceType, int>(rt, tot[(int) rt]))
                .OrderByDescending(e => e.Value).ToList();
            var list = new List<object>();
            foreach (var e in keyValuePairs)
                if (e.Value > 0) list.Add(e.Key);
            return StringUtils.Join(list, ",");
        }

        public static List<ValidationError> Validate(Profile owner, string deckName) {
            List<ValidationError> errors = new List<ValidationError>();

            // Returns straight away when there are too few cards, so a short stored deck reports
            // only this one error.
            if (DeckCard.CountCardsInDeck(owner, deckName).Value < MIN_CARDS_IN_DECK) {
                errors.Add(new ValidationError(MIN_CARDS_IN_DECK_ERROR));
                return errors;
            }
            
            // Need cards to be in_deck=1 to show up when the cards are loaded, so check the DeckCard table
            if (DeckCard.HasTooManySameCards(owner, deckName, MAX_CARDS_SAME_TYPE))
                errors.Add(new ValidationError(MAX_CARDS_SAME_TYPE_ERROR));

            return errors;
        }
        
        public static List<ValidationError> Validate(ICollection<Card> cards) {
            List<ValidationError> errors = new List<ValidationError>();

            // Unlike the stored-deck overload, both checks always run here, so a short deck can
            // also get type-count errors. An empty collection gets only the size error.
            if (cards.Count < MIN_CARDS_IN_DECK) {
                errors.Add(new ValidationError(MIN_CARDS_IN_DECK_ERROR));
            }
            
            CheckCardTypeCount(errors, cards);

            return errors;
        }

        public static void ReassignCardsAndRepair(List<Card> cards, Profile newOwner) {
            var deckIds = new java.util.JavaHashSet<long?>();
            foreach (Card c in cards) {
                // Deck ids must be collected before DeleteFromDecks removes the links. The set
                // also keeps a deck shared by several cards from being repaired more than once.
                deckIds.AddAll(DeckCard.FindDeckIdsForCard(c));
                DeckCard.DeleteFromDecks(c);
                c.owner = newOwner.Id();
                c.Save();
            }
            foreach (long? deckId in deckIds)
                DeckEntity.FindDeck(deckId).RepairIfNeeded();
        }

        private static void CheckCardTypeCount(List<ValidationError> errors, ICollection<Card> cards) {
            var map = new java.util.JavaHashMap<CardType, int?>();
            foreach (Card c in cards) {
                CardType t = c.type;
                int? count = map.Get(t);
                map.Put(t, count == null ? 1 : count + 1);
            }
            foreach (var e in map) {
                int? count = e.Value;
                // Adds one error per over-limit type, made of the message, a space and that type's
                // name. The errors come in the hash map's iteration order.
                if (count > MAX_CARDS_SAME_TYPE)
                    errors.Add(new ValidationError(MAX_CARDS_SAME_TYPE_ERROR + " " + e.Key.name));
            }
        }
    }
}
