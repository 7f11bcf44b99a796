/*
 * Marks the sender ready through Act, so errors come back as failure replies.
 */
namespace platform.message.tournament
{
    public class TournamentReady : TournamentMessage
    {
        public override Message Handle()
        {
            return Act(s => s.Ready(sender.Id().Value));
        }
    }
}
