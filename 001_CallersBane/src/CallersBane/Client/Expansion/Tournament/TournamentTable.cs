using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Client.Expansion.Tournament
{
    /// <summary>
    /// Moving scrolls into and out of a tournament sideboard, kept apart from the game so that it is
    /// testable. The decks themselves are the ordinary deck serialisation — what moves is only the
    /// marker that says a scroll is the sideboard's rather than the deck's.
    /// </summary>
    public sealed class TournamentTable
    {
        /// <summary>
        /// Scroll ids the table was handed, split by where they started; Reset and Changed measure
        /// against these.
        /// </summary>
        private readonly HashSet<long> startDeck, startSideboard;
        private readonly int minDeck;
        private readonly HashSet<long> sideboard = new HashSet<long>();

        public TournamentTable(TournamentDeckMode mode, int minDeck, int maxSideboard,
            IEnumerable<Card> deck, IEnumerable<Card> sideboard)
        {
            Mode = mode;
            this.minDeck = minDeck;
            MaxSideboard = maxSideboard;

            // A null deck or sideboard counts as empty.
            var given = new List<Card>(deck ?? Enumerable.Empty<Card>());
            var give = new List<Card>(sideboard ?? Enumerable.Empty<Card>());
            // A check-in builds its deck from nothing, so any scroll handed in is refused.
            if (mode == TournamentDeckMode.CheckIn && given.Count + give.Count > 0)
            {
                throw new ArgumentException("At check-in the table starts empty.", nameof(deck));
            }
            // Every scroll handed in, deck first and sideboard after, is what the table was
            // registered with.
            Registered = given.Concat(give).ToList();
            startDeck = new HashSet<long>(given.Select(c => c.getId()));
            startSideboard = new HashSet<long>(give.Select(c => c.getId()));
            // The sideboard marks start as the sideboard that was handed in.
            Reset();
        }

        public TournamentDeckMode Mode { get; }
        public int MaxSideboard { get; }
        public IReadOnlyList<Card> Registered { get; }

        /// <summary>
        /// The scrolls a deck is played with — at a check-in, the least it must hold.
        /// </summary>
        public int DeckSize => Mode == TournamentDeckMode.CheckIn ? minDeck : startDeck.Count;

        public bool CanMoveScrolls => Mode != TournamentDeckMode.View;
        public bool CanReturnScrolls => Mode == TournamentDeckMode.CheckIn;

        /// <summary>
        /// Membership is by id, so two scroll objects with the same id share one mark; null is
        /// never in the sideboard.
        /// </summary>
        public bool InSideboard(Card card) => card != null && sideboard.Contains(card.getId());

        /// <summary>
        /// Marking is idempotent: adding an id already marked, or removing one not marked, changes
        /// nothing.
        /// </summary>
        public void Place(long cardId, bool inSideboard)
        {
            if (inSideboard) sideboard.Add(cardId);
            else sideboard.Remove(cardId);
        }

        /// <summary>Forget sideboard marks of scrolls no longer on the table.</summary>
        public void Keep(IEnumerable<Card> table)
            => sideboard.IntersectWith((table ?? Enumerable.Empty<Card>()).Select(c => c.getId()));

        public void Reset()
        {
            sideboard.Clear();
            sideboard.UnionWith(startSideboard);
        }

        public List<Card> Deck(IEnumerable<Card> table)
            => (table ?? Enumerable.Empty<Card>()).Where(c => !InSideboard(c)).ToList();

        public List<Card> Sideboard(IEnumerable<Card> table)
            => (table ?? Enumerable.Empty<Card>()).Where(InSideboard).ToList();

        /// <summary>
        /// Only the deck's ids are compared as a set, so moving scrolls around without changing
        /// which are in the deck is no change.
        /// </summary>
        public bool Changed(IEnumerable<Card> table)
            => !startDeck.SetEquals(Deck(table).Select(c => c.getId()));

        /// <summary>Reasons the table is not a legal tournament deck — empty when it is.</summary>
        public List<string> Problems(IEnumerable<Card> table)
        {
            var problems = new List<string>();
            // Copied once so that the table is walked for the deck count and the total alike.
            var all = new List<Card>(table ?? Enumerable.Empty<Card>());
            int deck = Deck(all).Count;
            // Whatever is not in the deck is in the sideboard, e.g. 50 on the table with 42 in the
            // deck leaves 8.
            int side = all.Count - deck;

            switch (Mode)
            {
                case TournamentDeckMode.CheckIn:
                    // An empty deck gets its own message rather than the count below, and the
                    // count is then skipped.
                    if (deck == 0) problems.Add("Put your deck on the table: load a saved deck, or drag scrolls from your collection.");
                    else if (deck < minDeck) problems.Add($"Your deck has {Scrolls(deck)}: it needs at least {minDeck}.");
                    if (side > MaxSideboard) problems.Add($"Your sideboard has {Scrolls(side)}: it holds at most {MaxSideboard}. Move {side - MaxSideboard} to your deck or back to your collection.");
                    break;
                case TournamentDeckMode.Swap:
                    // A swap must keep the deck at exactly the size it started with; View mode
                    // falls through with no problems.
                    if (deck > DeckSize) problems.Add($"Your deck has {Scrolls(deck)}: move {deck - DeckSize} to your sideboard, so that it keeps its {DeckSize}.");
                    else if (deck < DeckSize) problems.Add($"Your deck has {Scrolls(deck)}: move {DeckSize - deck} from your sideboard into it, so that it keeps its {DeckSize}.");
                    break;
            }
            return problems;
        }

        /// <summary>
        /// Singular only for exactly one; zero and negatives read as plural.
        /// </summary>
        public static string Scrolls(int n) => n == 1 ? "1 scroll" : $"{n} scrolls";
    }
}
