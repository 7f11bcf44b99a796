using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay
{
    public sealed class BorrowedCard : Card
    {
        private static long s_id;

        /// <summary>
        /// This copy keeps the original card's id, so the lent card and its source share one id.
        /// Only the owner is changed.
        /// </summary>
        public BorrowedCard(Card card, int owner) : base(card.Id, owner, card.Type)
        {
            Tradable = card.Tradable;
            Level = card.Level;
        }

        // A new card of the given type, with a freshly drawn id.
        public BorrowedCard(CardType ct, int newOwner) : base(NextId(), newOwner, ct)
        {
            Tradable = false;
            Level = 0;
        }

        private static long NextId()
        {
            // The increment is atomic, so concurrent draws each get a distinct id. The first id
            // after a reset to value is value + 1.
            return System.Threading.Interlocked.Increment(ref s_id);
        }

        // Sets where the id sequence continues from.
        public static void ResetIds(long value = 0)
        {
            System.Threading.Interlocked.Exchange(ref s_id, value);
        }

        // Copies of the given cards, each owned by newOwner.
        public static List<Card> ToBorrowedCards(IEnumerable<Card> toBorrow, int newOwner)
        {
            // Each card keeps its own id, tradability and level. Only the owner becomes newOwner.
            return new List<Card>(toBorrow.Select(c => (Card)new BorrowedCard(c, newOwner)));
        }
    }
}
