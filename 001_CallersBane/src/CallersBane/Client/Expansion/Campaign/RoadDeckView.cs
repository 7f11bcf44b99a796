using System;
using System.Collections.Generic;

namespace CallersBane.Client.Expansion.Campaign {
    // A patron's starting deck as the store's own deck message: one numbered Card per id the
    // catalogue knows; ids it has no type for are skipped.
    public static class RoadDeckView {
        public const string DeckName = "Callers' Road";

        public static DeckCardsMessage For(int[] deck, Func<int, CardType> typeOf) {
            var cards = new List<Card>();
            foreach (var id in deck ?? new int[0]) {
                var type = typeOf(id);
                // Numbers follow the cards that were kept, so they run from 1 with no gaps where
                // unknown ids were skipped.
                if (type != null) cards.Add(new Card(cards.Count + 1, type));
            }
            return new DeckCardsMessage(DeckName) { cards = cards.ToArray() };
        }
    }
}
