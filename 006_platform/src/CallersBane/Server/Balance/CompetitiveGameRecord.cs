/*
 * Holds the facts of one finished competitive game: ids and tournament reference, times and
 * rounds, both seats' profiles, ratings before and after, resources, winner, end reason and build
 * id. The deck lists and per-player card counts are get-only collections that are created empty
 * with the record, and callers add to them.
 */
using System.Collections.Generic;

namespace CallersBane.Server.Balance
{
    /// <summary>
    /// Immutable completed-game facts retained for long-term balance analysis.
    /// </summary>
    public sealed class CompetitiveGameRecord
    {
        public long GameId { get; set; }
        public CompetitiveGameKind Kind { get; set; }
        public TournamentGameRef Tournament { get; set; }
        public long StartedAt { get; set; }
        public long EndedAt { get; set; }
        public int Rounds { get; set; }
        public int WhiteProfileId { get; set; }
        public int BlackProfileId { get; set; }
        public int WhiteRatingBefore { get; set; }
        public int BlackRatingBefore { get; set; }
        public int WhiteRatingAfter { get; set; }
        public int BlackRatingAfter { get; set; }
        public Seat Winner { get; set; }
        public string EndReason { get; set; }
        public string WhiteResources { get; set; }
        public string BlackResources { get; set; }
        public string BuildId { get; set; }

        /// <summary>
        /// Each deck keeps one list instance for the record's life; only its contents change.
        /// </summary>
        public IList<int> WhiteDeck { get; } = new List<int>();
        public IList<int> BlackDeck { get; } = new List<int>();

        /// <summary>One row per exact player and classified card type.</summary>
        public IList<CompetitiveCardCount> Cards { get; } = new List<CompetitiveCardCount>();
    }

    /// <summary>
    /// Fixes the player and card type when constructed, while the four counters are settable and
    /// start at 0.
    /// </summary>
    public sealed class CompetitiveCardCount
    {
        public CompetitiveCardCount(int profileId, int cardTypeId)
        {
            ProfileId = profileId;
            CardTypeId = cardTypeId;
        }

        public int ProfileId { get; }
        public int CardTypeId { get; }
        public int InDeck { get; set; }
        public int Drawn { get; set; }
        public int Played { get; set; }
        public int Sacrificed { get; set; }
    }
}
