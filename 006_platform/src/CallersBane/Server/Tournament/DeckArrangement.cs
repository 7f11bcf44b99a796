/*
 * Holds a player's deck and sideboard as lists of its own and checks such lists against the
 * tournament settings. Validate gathers every broken rule into a list of messages instead of
 * stopping at the first, and counts cards across deck and sideboard together. Rearrange turns two
 * lists of card ids into a new arrangement of the same cards, so scrolls move between deck and
 * sideboard while this instance stays as it was.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace CallersBane.Server.Tournament
{
    /// <summary>
    /// A deck and a sideboard, checked against the format by <see cref="Validate"/>.
    /// </summary>
    public sealed class DeckArrangement
    {
        public DeckArrangement(IEnumerable<CardSnapshot> deck, IEnumerable<CardSnapshot> sideboard)
        {
            // The lists are copied, so later changes to the caller's collections do not reach this
            // arrangement.
            Deck = new List<CardSnapshot>(deck ?? throw new ArgumentNullException("deck"));
            Sideboard = new List<CardSnapshot>(sideboard ?? throw new ArgumentNullException("sideboard"));
        }

        public IReadOnlyList<CardSnapshot> Deck { get; }

        public IReadOnlyList<CardSnapshot> Sideboard { get; }

        /// <summary>
        /// What is wrong with this deck and sideboard against these settings; empty when they are fit.
        /// Duplicates are found by card id; the copy limit counts the cards of each type.
        /// </summary>
        public static List<string> Validate(IList<CardSnapshot> deck, IList<CardSnapshot> sideboard,
            TournamentSettings settings, Func<int, string> typeName)
        {
            if (deck == null || sideboard == null)
            {
                throw new ArgumentNullException(deck == null ? "deck" : "sideboard");
            }

            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            List<string> problems = new List<string>();

            // Both size checks are inclusive: a deck of exactly MinDeck scrolls passes, and so
            // does a sideboard of exactly MaxSideboard.
            if (deck.Count < settings.MinDeck)
            {
                problems.Add("Deck must have at least " + settings.MinDeck.ToString(CultureInfo.InvariantCulture) + " scrolls.");
            }

            if (sideboard.Count > settings.MaxSideboard)
            {
                problems.Add("A sideboard can have at most " + settings.MaxSideboard.ToString(CultureInfo.InvariantCulture) + " scrolls.");
            }

            // a card in the deck twice, or once in each, is one card asked for twice
            HashSet<long> seen = new HashSet<long>();
            // Sorted by type id, so copy-limit messages come out in ascending type order.
            SortedDictionary<int, int> byType = new SortedDictionary<int, int>();
            bool duplicate = false;

            // One pass over both lists lets seen and byType span deck and sideboard alike.
            foreach (IList<CardSnapshot> list in new[] { deck, sideboard })
            {
                foreach (CardSnapshot card in list)
                {
                    if (!seen.Add(card.CardId))
                    {
                        // The flag yields a single message however many repeats there are; a
                        // repeated card is still counted again towards its type.
                        duplicate = true;
                    }

                    int count;

                    byType.TryGetValue(card.TypeId, out count);
                    byType[card.TypeId] = count + 1;
                }
            }

            if (duplicate)
            {
                problems.Add("A scroll can be in the deck or the sideboard only once.");
            }

            foreach (KeyValuePair<int, int> entry in byType)
            {
                // With a limit of 3, three cards of type 7 in the deck and one in the sideboard
                // make 4 and give one message for type 7.
                if (entry.Value > settings.CopyLimit)
                {
                    // The type is named by typeName when one is given and it returns a name, else
                    // by its numeric id.
                    problems.Add("Deck and sideboard can't have more than "
                        + settings.CopyLimit.ToString(CultureInfo.InvariantCulture) + " scrolls of the same type. "
                        + ((typeName == null ? null : typeName(entry.Key)) ?? entry.Key.ToString(CultureInfo.InvariantCulture)));
                }
            }

            return problems;
        }

        /// <summary>
        /// A new deck and sideboard out of these cards, moving between the two sets; every card has to
        /// be in one of them. The deck keeps the count the current deck has.
        /// </summary>
        public DeckArrangement Rearrange(IList<long> deckIds, IList<long> sideboardIds)
        {
            if (deckIds == null || sideboardIds == null)
            {
                throw new ArgumentNullException(deckIds == null ? "deckIds" : "sideboardIds");
            }

            Dictionary<long, CardSnapshot> byId = new Dictionary<long, CardSnapshot>();

            foreach (CardSnapshot card in Deck)
            {
                // Cards are keyed by id across both lists; the checks below compare against this
                // count of distinct ids.
                byId[card.CardId] = card;
            }

            foreach (CardSnapshot card in Sideboard)
            {
                byId[card.CardId] = card;
            }

            if (deckIds.Count != Deck.Count)
            {
                throw new TournamentException("Swap scrolls one for one: the deck keeps its "
                    + Deck.Count.ToString(CultureInfo.InvariantCulture) + " scrolls.");
            }

            // With the total matching and Take refusing unknown or repeated ids, every card held
            // ends up in exactly one new list. With deck A, B and sideboard C, deck [C, A] and
            // sideboard [B] are accepted, while [A, A] and [C] pass this count and fail in Take.
            if (deckIds.Count + sideboardIds.Count != byId.Count)
            {
                throw new TournamentException("Only the scrolls you checked in with can be swapped, each once.");
            }

            HashSet<long> used = new HashSet<long>();

            CardSnapshot Take(long id)
            {
                CardSnapshot card;

                if (!byId.TryGetValue(id, out card) || !used.Add(id))
                {
                    throw new TournamentException("Only the scrolls you checked in with can be swapped, each once.");
                }

                return card;
            }

            List<CardSnapshot> newDeck = new List<CardSnapshot>();
            List<CardSnapshot> newSideboard = new List<CardSnapshot>();

            foreach (long id in deckIds)
            {
                newDeck.Add(Take(id));
            }

            foreach (long id in sideboardIds)
            {
                newSideboard.Add(Take(id));
            }

            // When the current lists hold no id twice, the new deck and sideboard keep their sizes
            // and per-type totals, since only the split of the same cards changes.
            return new DeckArrangement(newDeck, newSideboard);
        }
    }
}
