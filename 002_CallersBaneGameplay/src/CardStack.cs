/*
 * Holds ordered card lists for a player: CardStack treats index 0 as the top, drawing with Pop and
 * adding with Push, PushFirst or InsertRandom. Hand is an unordered list that refuses tokens on
 * single adds. Card does not override Equals, so Contains and Remove match by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay
{
    /// <summary>A stack of cards.</summary>
    public class CardStack : System.Collections.Generic.IEnumerable<Card>
    {
        protected readonly List<Card> cards = new List<Card>();

        public CardStack() { }

        /// <summary>
        /// The other constructor, SetCards and the IEnumerable overloads of Push and PushFirst copy
        /// the input first, so passing this stack's own Cards works.
        /// </summary>
        public CardStack(IEnumerable<Card> initial) => cards.AddRange(initial);

        public int Count => cards.Count;
        public int Size() => cards.Count;
        public bool IsEmpty => cards.Count <= 0;

        /// <summary>
        /// Both properties expose the live list read-only, so later pushes and pops show through
        /// them.
        /// </summary>
        public IReadOnlyList<Card> Cards => cards;

        /// <summary>Use it with care, because there will be no copy of these cards created!</summary>
        public IReadOnlyList<Card> GetCards() => cards;

        public void SetCards(IEnumerable<Card> c) { var list = c.ToList(); cards.Clear(); cards.AddRange(list); }

        public bool Contains(Card c) => cards.Contains(c);

        public void Shuffle() => RandomUtil.Shuffle(cards);
        public void Shuffle(JavaRandom rnd) => rnd.Shuffle(cards);

        public void Push(Card c) => cards.Add(c);
        public void Push(IEnumerable<Card> c) => cards.AddRange(c.ToList());

        public void PushFirst(Card c) => cards.Insert(0, c);
        /// <summary>
        /// Inserts the whole sequence at the top in its given order, so its first element becomes
        /// the new top card.
        /// </summary>
        public void PushFirst(IEnumerable<Card> c) => cards.InsertRange(0, c.ToList());

        public void Clear() => cards.Clear();

        /// <summary>
        /// The bound of Count + 1 lets the card land after the last card as well as before any
        /// card.
        /// </summary>
        public void InsertRandom(Card card) => cards.Insert(RandomUtil.Random().NextInt(cards.Count + 1), card);

        public void InsertRandom(IEnumerable<Card> c)
        {
            foreach (Card cd in c.ToList()) InsertRandom(cd);
        }

        public Card RemoveRandom()
        {
            int index = RandomUtil.Random().NextInt(cards.Count);
            Card c = cards[index];
            cards.RemoveAt(index);
            return c;
        }

        public List<Card> RemoveRandom(int count)
        {
            // The count is checked before anything is removed, so a request that is too large
            // leaves the stack unchanged.
            if (count > cards.Count)
                throw new System.InvalidOperationException("Trying to remove too many cards: " + count + " > " + cards.Count);
            List<Card> res = new List<Card>();
            for (int i = 0; i < count; i++) res.Add(RemoveRandom());
            return res;
        }

        /// <summary>Removes the card at the top of the stack (the first card).</summary>
        public Card Pop()
        {
            // On an empty stack the list indexer throws ArgumentOutOfRangeException.
            Card c = cards[0];
            cards.RemoveAt(0);
            return c;
        }

        /// <summary>Removes the given number of cards, starting with the top card (the first card).</summary>
        public List<Card> Pop(int n)
        {
            List<Card> res = new List<Card>();
            while (n-- > 0) res.Add(Pop());
            return res;
        }

        /// <summary>Removes the card at the bottom of the stack (the last card).</summary>
        public Card PopLast()
        {
            Card c = cards[cards.Count - 1];
            cards.RemoveAt(cards.Count - 1);
            return c;
        }

        public List<Card> PopLast(int n)
        {
            List<Card> res = new List<Card>();
            // Returns bottom cards in order from the bottom up.
            for (int i = 0; i < n; i++) res.Add(PopLast());
            return res;
        }

        /// <summary>Removes the specified card.</summary>
        public Card Remove(Card c)
        {
            if (cards.Remove(c)) return c;
            throw new System.InvalidOperationException("Card not in stack!");
        }

        public Card Remove(CardUtil.ICardPredicate predicate)
        {
            // Removes only the first match from the top and returns null when nothing matches.
            for (int i = 0; i < cards.Count; i++)
            {
                if (predicate.Invoke(cards[i]))
                {
                    Card c = cards[i];
                    cards.RemoveAt(i);
                    return c;
                }
            }
            return null;
        }

        /// <summary>Returns a new stack with exactly the same contents, but in random order.</summary>
        public CardStack GetShuffled()
        {
            CardStack s = new CardStack(cards);
            s.Shuffle();
            return s;
        }

        public IEnumerator<Card> GetEnumerator()
        {
            // Enumerating a copy lets the caller push or pop on the stack inside a foreach.
            return new List<Card>(cards).GetEnumerator(); // iterate over a snapshot
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The player's "hand".</summary>
    public sealed class Hand
    {
        public const int MaximumScrollsForCycle = 7;

        private readonly List<Card> cards = new List<Card>();

        public int Count => cards.Count;
        public int Size() => cards.Count;

        public IReadOnlyList<Card> Cards => cards;

        /// <summary>
        /// Returns a copy, unlike Cards, which is the live list.
        /// </summary>
        public List<Card> GetCards() => new List<Card>(cards);

        public void AddCard(Card c)
        {
            // Tokens are dropped without notice here, while AddCards adds its cards without this
            // check.
            if (c.IsToken()) return; // tokens must never end up here
            cards.Add(c);
        }

        public void AddCards(IEnumerable<Card> c) => cards.AddRange(c.ToList());

        public void Remove(Card c)
        {
            if (!cards.Remove(c)) throw new System.InvalidOperationException("Card not in hand");
        }

        public void RemoveCard(Card c) => Remove(c);

        public bool Contains(Card c) => cards.Contains(c);

        /// <summary>
        /// Searches by Id rather than WireId and returns null when no card matches.
        /// </summary>
        public Card Get(long id) => cards.FirstOrDefault(c => c.Id == id);
        public Card GetCard(long id) => Get(id);

        public void Clear() => cards.Clear();
    }
}
