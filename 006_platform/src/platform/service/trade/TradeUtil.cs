/*
 * Withdraws every pending trade invite that involves a profile and tells the other party. Each
 * removed invite sent by that profile produces a CancelInvite message to its recipient. Each
 * invite sent to that profile produces a DeclineRequest message to its sender. Invites are removed
 * under TradeService's lock before any message is posted.
 */
using platform.message.trade;
using platform.model.entity;
using platform.util;

namespace platform.service.trade
{
    public class TradeUtil
    {
        public static void CancelAllInvites(Profile p)
        {
            foreach (TradeView tradeView in TradeService.RemoveInvitations(p))
            {
                if (p.Equals(tradeView.from.profile))
                {
                    MessageCenter.Post(TradeResponse.CancelInvite(tradeView.from.profile, tradeView.to.profile), tradeView.to.profile);
                }
                else
                {
                    MessageCenter.Post(TradeResponse.DeclineRequest(tradeView.from.profile, tradeView.to.profile), tradeView.from.profile);
                }
            }
        }
    }
}
