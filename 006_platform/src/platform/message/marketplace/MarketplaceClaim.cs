/*
 * Claims a marketplace transaction for the sender through the service, then pushes fresh profile
 * data and replies Ok. Demo profiles are refused.
 */
using System;
using platform.message;
using platform.message.profile;
using platform.service;
using platform.service.marketplace;
using platform.util;

namespace platform.message.marketplace
{
    public class MarketplaceClaim : MarketplaceMessage
    {
        private long? transactionId;

        public override platform.message.Message Handle()
        {
            if(sender.IsDemo())return DemoFail();

            // A missing id throws instead of returning Fail, since nothing in this method catches
            // it.
            if (!transactionId.HasValue)
                throw new ArgumentException("You must set the transaction id.");

            MarketplaceService.Get().Claim(sender, transactionId);

            MessageCenter.Post(new ProfileDataInfo(sender), sender);
            return Ok();
        }
    }
}
