namespace CallersBane.Server.Tournament
{
    public sealed class TournamentRecord
    {
        public long Id { get; set; }
        /// <summary>the three points of time are epoch milliseconds</summary>
        public long SignupAt { get; set; }
        public long CheckinAt { get; set; }
        public long StartsAt { get; set; }
        public TournamentPhase Phase { get; set; }
        /// <summary>how many showed at check-in</summary>
        public int Players { get; set; }
        /// <summary>how much the players paid to play, in gold</summary>
        public int Pool { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// Set once the event finishes or is cancelled.
        /// </summary>
        public long? FinishedAt { get; set; }
    }
}
