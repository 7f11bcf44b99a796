/*
 * Holds one tournament's schedule, entry rules, prize pool, bracket matches and the current
 * player's record, as read by the panel.
 */
namespace CallersBane.Client.Expansion.Tournament
{
    public class TournamentState
    {
        public long id;
        public string state;
        public long serverTime;
        public long signupAt;
        public long checkinAt;
        public long startsAt;
        public int entrants;
        public int checkedIn;
        public int entryFee;
        public int minRankedWins;
        public int pool;
        public int minPlayers;
        public int minDeck;
        public int maxSideboard;
        /// <summary>
        /// Ready window in seconds; the rules text shows it in whole minutes.
        /// </summary>
        public int readySeconds;
        public string note;
        public TournamentMatch[] matches;
        public TournamentMe me;
    }
}
