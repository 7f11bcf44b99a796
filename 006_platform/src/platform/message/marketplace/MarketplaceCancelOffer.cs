/*
 * Cancels an offer by id for the sender through the marketplace service and replies Ok. Demo
 * profiles are refused, and an ArgumentException or NotFoundException from the service becomes a
 * Fail reply with its text.
 */
using System;
using com.valralor.commons.system;
using platform.message;
using platform.util;

namespace platform.message.marketplace
{
    public class MarketplaceCancelOffer : MarketplaceMessage
    {
        private long? offerId;

        public override platform.message.Message Handle()
        {
            if(sender.IsDemo())return DemoFail();

            try
            {
                GetMarketplaceService().CancelOffer(offerId, sender);
            }
            catch(ArgumentException e)
            {
                return Fail(e.Message);
            }
            catch(NotFoundException e)
            {
                return Fail(e.Message);
            }
            
            return Ok();
        }
    }
}
