/*
 * Tells the invitee who invited them; TradeInvite posts it with the inviter's profile.
 */
using platform.model.entity;

namespace platform.message.trade
{
    public class TradeInviteForward : Message
    {
        public Profile inviter;

        public TradeInviteForward()
        {
        }

        public TradeInviteForward(Profile inviter)
        {
            this.inviter = inviter;
        }
    }
}
