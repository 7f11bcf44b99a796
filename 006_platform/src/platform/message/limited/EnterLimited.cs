/*
 * Rejects demo profiles, enters the sender into limited mode through the service, pushes the next
 * cards to pick, and then echoes this message back as the reply.
 */
using platform.message.limited;
using platform.service;
using platform.service.limited;

namespace platform.message.limited
{
    public class EnterLimited : LimitedMessage
    {
        public override Message Handle()
        {
            if(sender.IsDemo())return DemoFail();

            LimitedService.EnterLimited(sender);
            MessageCenter.Post(new NextCardsLimited(sender), sender);
            return this;
        }
    }
}
