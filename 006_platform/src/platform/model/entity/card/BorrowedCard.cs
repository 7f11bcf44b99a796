/*
 * Makes in-memory card copies that belong to another owner and can never be persisted.
 * ToBorrowedCards copies each card's type, id, tradable flag and level under the new owner. The
 * CardType constructor builds a non-tradable level-0 card with an id from a process-wide counter.
 * Save always throws, so a borrowed card cannot overwrite or create a database row.
 */
using System.Collections.Generic;

using javax.persistence;
using org.hibernate.annotations;

using CallersBane.Gameplay;
using platform.model.entity.deck;
using platform.util.function;


namespace platform.model.entity.card
{
    public class BorrowedCard : Card
    {
        public static List<Card> ToBorrowedCards(ICollection<Card> toBorrow, int? newOwner)
        {
            var borrowed = new List<Card>();
            foreach(var c in toBorrow)
                borrowed.Add(new BorrowedCard(c, newOwner));
            return borrowed;
        }

        private static long s_id = 0;

        public BorrowedCard(Card card, int? owner) 
        {
            this.owner = owner;
            this.type = card.type;
            this.id = card.id;
            this.tradable = card.tradable;
            this.level = card.level;
        }

        public BorrowedCard(CardType ct, int? newOwner)
        {
            owner = newOwner;
            type = ct;
            // Interlocked.Increment gives each construction a distinct id, even across threads;
            // the first card gets 1, the next 2, and so on.
            id = System.Threading.Interlocked.Increment(ref s_id);
            tradable = false;
            level = 0;
        }

        public override Card Save()
        {
            throw new System.InvalidOperationException("Trying to save a borrowed card.");
        }
    }
}
