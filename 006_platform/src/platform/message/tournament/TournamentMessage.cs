/*
 * Base for tournament requests. It finds the tournament service through the server container's
 * TournamentRegistry and gives handlers Act, which runs a service call and turns a
 * TournamentException into a failure reply. The constants are reply texts shared by callers.
 */
using CallersBane.Server.Tournament;
using platform.model.entity;

namespace platform.message.tournament
{
    public abstract class TournamentMessage : ReceivableMessage
    {
        public const string Off = "There are no tournaments on this server.";
        public const string MatchWaiting = "You are still in the weekly tournament: your match can begin at any moment.";
        public const string ChallengerMatchWaiting = "That player is still in the weekly tournament.";

        public static bool IsBusy(Profile profile)
        {
            // With no service running, every profile counts as not busy.
            return Service()?.IsBusy(profile.Id().Value) ?? false;
        }

        /// <summary>
        /// May return null when the registry holds no service, so callers check the result.
        /// </summary>
        protected static TournamentService Service()
        {
            return platform.bootstrapper.ServerContainer.GetContainer().GetComponent<TournamentRegistry>().Service;
        }

        /// <summary>
        /// Only TournamentException is caught, so its message reaches the client; any other
        /// exception propagates. A missing service fails with Off, and success gives Ok().
        /// </summary>
        protected Message Act(System.Action<TournamentService> action)
        {
            var service = Service();
            if (service == null)
                return Fail(Off);
            try
            {
                action(service);
            }
            catch (TournamentException ex)
            {
                return Fail(ex.Message);
            }
            return Ok();
        }
    }
}
