/*
 * Immutable position of one game in a tournament bracket: tournament id, match number and game
 * number, all set once in the constructor.
 */
namespace CallersBane.Server.Balance
{
    /// <summary>Where one tournament game sits in its bracket.</summary>
    public sealed class TournamentGameRef
    {
        public TournamentGameRef(long tournamentId, int matchNo, int gameNo)
        {
            TournamentId = tournamentId;
            MatchNo = matchNo;
            GameNo = gameNo;
        }

        public long TournamentId { get; }
        public int MatchNo { get; }
        public int GameNo { get; }
    }
}
