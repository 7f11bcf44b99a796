/*
 * Signs the sender up through Act; a missing service or a TournamentException becomes a failure
 * reply.
 */
namespace platform.message.tournament
{
    public class TournamentSignUp : TournamentMessage
    {
        public override Message Handle()
        {
            return Act(s => s.SignUp(sender.Id().Value));
        }
    }
}
