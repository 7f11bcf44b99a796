using System.Collections.Generic;

namespace CallersBane.Server.Tournament
{
    /// <summary>A player's standing in one tournament, as the store keeps it.</summary>
    public sealed class EntrantRecord
    {
        public long TournamentId { get; set; }

        public int ProfileId { get; set; }

        public long SignedUpAt { get; set; }

        /// <summary>The Unix millis of check-in, or null before it.</summary>
        public long? CheckedInAt { get; set; }

        public string DeckName { get; set; }

        /// <summary>
        /// These start empty rather than null, so a new record can be validated at once.
        /// </summary>
        public IList<CardSnapshot> Deck { get; set; } = new List<CardSnapshot>();

        public IList<CardSnapshot> Sideboard { get; set; } = new List<CardSnapshot>();

        public int FeePaid { get; set; }

        public int Refunded { get; set; }

        /// <summary>The place reached, 1 to 3, or null when there is none.</summary>
        public int? Place { get; set; }

        public int SeriesWon { get; set; }

        public int Prize { get; set; }

        public bool CheckedIn
        {
            get { return CheckedInAt != null; }
        }
    }
}
