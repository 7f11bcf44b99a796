/*
 * Status reply about a trade between two profiles, built through static factories that each fix
 * the Status. The profiles and status are private and set once in the constructor.
 */
using platform.model.entity;

namespace platform.message.trade
{
    public class TradeResponse : Message
    {
        private readonly Profile from;
        private readonly Profile to;
        private readonly Status status;

        public TradeResponse(Profile from, Profile to, Status status)
        {
            this.from = from;
            this.to = to;
            this.status = status;
        }

        public static Message AcceptRequest(Profile from, Profile to)
        {
            return new TradeResponse(from, to, Status.ACCEPT);
        }

        public static Message DeclineRequest(Profile from, Profile to)
        {
            return new TradeResponse(from, to, Status.DECLINE);
        }

        public static Message CancelInvite(Profile from, Profile to)
        {
            return new TradeResponse(from, to, Status.CANCEL);
        }

        public static Message Timeout(Profile from, Profile to)
        {
            return new TradeResponse(from, to, Status.DECLINE);
        }

        /// <summary>
        /// TradeCancel and TradeInvite use this factory to report a cancelled trade to both
        /// parties, with status CANCEL_BARGAIN rather than CANCEL.
        /// </summary>
        public static Message CancelBargain(Profile from, Profile to)
        {
            return new TradeResponse(from, to, Status.CANCEL_BARGAIN);
        }

        public enum Status
        {
            ACCEPT,
            CANCEL,
            DECLINE,
            TIMEOUT,
            CANCEL_BARGAIN
        }
    }
}
