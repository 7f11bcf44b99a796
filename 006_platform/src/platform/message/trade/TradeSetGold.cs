/*
 * Sets how much of the sender's gold is offered in the trade and posts the updated view to both
 * sides.
 */
using platform.model.entity;
using platform.service;
using platform.service.trade;

namespace platform.message.trade
{
    public class TradeSetGold : TradeMessage
    {
        public int? gold;

        public override Message Handle()
        {
            if (gold == null)
                return Fail("You must specify 'gold'.");

            // Zero passes this check. With a stored balance of 100, any amount up to 100 is
            // allowed, and 150 fails at the next check.
            if (gold < 0)
                return Fail("Gold must be positive.");

            var profileData = ProfileData.FindOrCreate(sender);
            if (gold > profileData.gold)
                return Fail("You don't have that much gold.");

            var view = TradeService.SetGold(sender, (int)gold);

            MessageCenter.Post(view, view.from.profile, view.to.profile);
            return Ok();
        }
    }
}
