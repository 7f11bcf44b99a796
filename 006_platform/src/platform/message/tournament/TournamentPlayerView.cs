/*
 * Carries one player's tournament status to the client as plain fields: sign-up and check-in
 * flags, the current match and its readiness, the win and loss record, placement and prize, and
 * the deck and sideboard as TournamentCardView arrays.
 */
namespace platform.message.tournament
{
    public class TournamentPlayerView
    {
        public bool signedUp;
        public bool checkedIn;
        public string requirement;
        public string deckName;
        public int match;
        public string opponent;
        public long readyBy;
        public bool ready;
        public bool opponentReady;
        public int gameNo;
        public int wins;
        public int losses;
        public bool startsFirst;
        public bool canSwap;
        public bool eliminated;
        public int place;
        public int prize;
        public TournamentCardView[] deck;
        public TournamentCardView[] sideboard;
    }
}
