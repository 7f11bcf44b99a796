/*
 * Withdraws the sender's acceptance of the current bargain through TradeService and posts the
 * updated view to both trading profiles.
 */
using platform.service;
using platform.service.trade;

namespace platform.message.trade
{
    public class TradeUnacceptBargain : TradeMessage
    {
        public override Message Handle()
        {
            var view = TradeService.UnacceptBargin(sender);

            MessageCenter.Post(view, view.from.profile, view.to.profile);
            return Ok();
        }
    }
}
