/*
 * Holds one tournament match's public fields as plain data with no behaviour of its own; whoever
 * builds it fills the fields.
 */
namespace platform.message.tournament
{
    public class TournamentMatchView
    {
        public int id;
        public int round;
        public string[] players;
        public int[] wins;
        public int bestOf;
        public int gameNo;
        public string state;
        public long gameId;
        public string winner;
        public long readyBy;
    }
}
