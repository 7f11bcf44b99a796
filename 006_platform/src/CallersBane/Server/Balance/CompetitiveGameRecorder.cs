using System;
using System.Collections.Generic;
using CallersBane.Gameplay;
using CallersBane.Server.Store;
using platform.model.entity;
using javax.persistence;

namespace CallersBane.Server.Balance
{
    /// <summary>
    /// Counts one competitive game's card flow while it is being played.
    ///
    /// The card events carry cards, not profiles, so the recorder keeps each
    /// seat's counts apart and files them against the right profile when
    /// Finish merges the record. A game whose Begin never ran was not counted
    /// from its start, so Finish discards it.
    ///
    /// A game still running when the server crashed never produces a GameEnd.
    /// The recorder therefore drops a tally once it is older than twelve hours.
    /// </summary>
    public sealed class CompetitiveGameRecorder
    {
        /// <summary>A tally older than this belongs to a game that will never end.</summary>
        public const long StaleAfterMs = 12 * 3600 * 1000L;

        /// <summary>
        /// Slots in each card type's counts array: drawn, played and sacrificed, in that order.
        /// AddCards reads them by the same indexes.
        /// </summary>
        private const int DrawnIndex = 0;
        private const int PlayedIndex = 1;
        private const int SacrificedIndex = 2;

        private sealed class Tally
        {
            /// <summary>
            /// Set by TallyFor when the first event for the game arrives, which may be a card event
            /// before Begin. DropStale measures age from here.
            /// </summary>
            public long StartedAt;
            /// <summary>
            /// False when card events created the tally without a GameStart. Finish then returns
            /// null rather than store a partial count.
            /// </summary>
            public bool Begun;
            public int WhiteRatingBefore;
            public int BlackRatingBefore;
            /// <summary>
            /// Keyed by card type id. Each value is a three-slot array indexed by DrawnIndex,
            /// PlayedIndex and SacrificedIndex.
            /// </summary>
            public readonly Dictionary<int, int[]> White = new Dictionary<int, int[]>();
            public readonly Dictionary<int, int[]> Black = new Dictionary<int, int[]>();
        }

        private readonly Func<long> clock;
        /// <summary>
        /// Keyed by game id. Every access holds gate, because events for many games can arrive on
        /// different threads.
        /// </summary>
        private readonly Dictionary<long, Tally> games = new Dictionary<long, Tally>();
        private readonly object gate = new object();

        public CompetitiveGameRecorder(Func<long> clock)
        {
            this.clock = clock ?? throw new ArgumentNullException("clock");
        }

        public int GamesInFlight { get { lock (gate) return games.Count; } }

        public void Begin(long gameId, int whiteRating, int blackRating)
        {
            lock (gate)
            {
                // Pruning only happens here, so stale tallies last until some game begins.
                DropStale();
                // Reuses a tally that earlier card events created, keeping their counts and
                // original StartedAt.
                Tally tally = TallyFor(gameId);
                tally.Begun = true;
                tally.WhiteRatingBefore = whiteRating;
                tally.BlackRatingBefore = blackRating;
            }
        }

        public void Drawn(long gameId, Seat seat, int cardTypeId) { Count(gameId, seat, cardTypeId, DrawnIndex); }
        public void Played(long gameId, Seat seat, int cardTypeId) { Count(gameId, seat, cardTypeId, PlayedIndex); }
        public void Sacrificed(long gameId, Seat seat, int cardTypeId) { Count(gameId, seat, cardTypeId, SacrificedIndex); }

        /// <summary>
        /// Merges the tally into a filled record and removes it. Returns null,
        /// keeping nothing about the game, when Begin never ran.
        /// </summary>
        public CompetitiveGameRecord Finish(long gameId, CompetitiveGameRecord record)
        {
            if (record == null) throw new ArgumentNullException("record");

            Tally tally;
            lock (gate)
            {
                // An unknown game, or one already finished, forgotten or dropped as stale, leaves
                // no record.
                if (!games.TryGetValue(gameId, out tally)) return null;
                // Removed inside the lock so that a second Finish for the same game gets null. The
                // merge then runs outside the lock on a tally nothing else can reach.
                games.Remove(gameId);
            }
            if (!tally.Begun) return null;

            record.StartedAt = tally.StartedAt;
            record.WhiteRatingBefore = tally.WhiteRatingBefore;
            record.BlackRatingBefore = tally.BlackRatingBefore;
            // Clearing first means a record that is filled twice carries no duplicate card rows.
            record.Cards.Clear();

            AddCards(record, record.WhiteProfileId, record.WhiteDeck, tally.White);
            AddCards(record, record.BlackProfileId, record.BlackDeck, tally.Black);
            return record;
        }

        /// <summary>A mulligan redeals the hand, so what was drawn before it is not counted.</summary>
        public void Mulliganed(long gameId, Seat seat)
        {
            lock (gate)
            {
                Tally tally;
                // A mulligan for a game with no tally creates nothing.
                if (!games.TryGetValue(gameId, out tally)) return;
                // Zeroes only the drawn slot of this seat. Played and sacrificed counts stay as
                // they were.
                foreach (int[] counts in (seat == Seat.White ? tally.White : tally.Black).Values)
                    counts[DrawnIndex] = 0;
            }
        }

        public void Forget(long gameId) { lock (gate) games.Remove(gameId); }

        private void Count(long gameId, Seat seat, int cardTypeId, int index)
        {
            lock (gate)
            {
                // TallyFor creates the tally when none exists, so card events ahead of Begin are
                // kept but leave Begun false.
                Dictionary<int, int[]> side = (seat == Seat.White ? TallyFor(gameId).White : TallyFor(gameId).Black);
                int[] counts;
                if (!side.TryGetValue(cardTypeId, out counts))
                {
                    // One slot each for drawn, played and sacrificed.
                    counts = new int[3];
                    side[cardTypeId] = counts;
                }
                counts[index]++;
            }
        }

        private Tally TallyFor(long gameId)
        {
            Tally tally;
            if (!games.TryGetValue(gameId, out tally))
            {
                tally = new Tally { StartedAt = clock() };
                games[gameId] = tally;
            }
            return tally;
        }

        private void DropStale()
        {
            long now = clock();
            List<long> stale = new List<long>();
            foreach (KeyValuePair<long, Tally> entry in games)
                if (now - entry.Value.StartedAt > StaleAfterMs) stale.Add(entry.Key);
            // Collected first and removed afterwards, because a Dictionary cannot be changed while
            // it is being enumerated.
            foreach (long gameId in stale) games.Remove(gameId);
        }

        // Deck rows are always written, zero drawn included.
        private static void AddCards(CompetitiveGameRecord record, int profileId,
                                     IList<int> deck, Dictionary<int, int[]> counts)
        {
            // Sorted by card type id, so rows are added in a fixed order.
            SortedDictionary<int, CompetitiveCardCount> rows = new SortedDictionary<int, CompetitiveCardCount>();

            CompetitiveCardCount Row(int cardTypeId)
            {
                CompetitiveCardCount row;
                if (!rows.TryGetValue(cardTypeId, out row))
                {
                    row = new CompetitiveCardCount(profileId, cardTypeId);
                    rows[cardTypeId] = row;
                }
                return row;
            }

            // A card listed twice in the deck gives InDeck 2. A deck card that was never drawn
            // still gets a row with zero counts.
            foreach (int typeId in deck) Row(typeId).InDeck++;
            // A card that was counted but is not in the deck still gets a row, with InDeck 0.
            foreach (KeyValuePair<int, int[]> count in counts)
            {
                CompetitiveCardCount row = Row(count.Key);
                row.Drawn = count.Value[DrawnIndex];
                row.Played = count.Value[PlayedIndex];
                row.Sacrificed = count.Value[SacrificedIndex];
            }

            foreach (CompetitiveCardCount row in rows.Values) record.Cards.Add(row);
        }
    }
}
