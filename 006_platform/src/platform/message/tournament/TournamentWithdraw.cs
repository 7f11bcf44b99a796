/*
 * Message that withdraws the sending profile from the tournament through the shared Act helper.
 */
using platform.service.store;

namespace platform.message.tournament
{
    public class TournamentWithdraw : TournamentMessage
    {
        public override Message Handle()
        {
            return Act(s => s.Withdraw(sender.Id().Value));
        }
    }
}
