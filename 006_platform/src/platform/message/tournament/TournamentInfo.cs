/*
 * Answers a tournament info request with a new TournamentInfo holding the sender's TournamentView.
 * When no tournament service is running, the reply carries a null view instead of a failure.
 */
using CallersBane.Server.Tournament;

namespace platform.message.tournament
{
    public class TournamentInfo : TournamentMessage
    {
        public TournamentView tournament;

        public TournamentInfo()
        {
        }

        public TournamentInfo(TournamentView tournament)
        {
            this.tournament = tournament;
        }

        public override Message Handle()
        {
            var service = Service();
            return new TournamentInfo(service == null ? null : TournamentView.For(service, sender.Id().Value));
        }
    }
}
