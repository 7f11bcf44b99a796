/*
 * Completes a deal on an offer for the sender through the marketplace service, then pushes fresh
 * profile data and replies Ok. Demo profiles are refused.
 */
using System;
using platform.message;
using platform.message.profile;
using platform.model.entity.card;
using platform.service;
using platform.service.marketplace;
using platform.service.marketplace.validation.deal;
using platform.util;

namespace platform.message.marketplace
{
    public class MarketplaceMakeDeal : MarketplaceMessage
    {
        private long? offerId;

        public override platform.message.Message Handle()
        {
            if(sender.IsDemo())return DemoFail();

            try
            {
                GetMarketplaceService().MakeDeal(offerId, sender);
            }
            catch(InvalidDealException e)
            {
                return Fail(e.Message);
            }
            catch(com.valralor.commons.system.NotFoundException)
            {
                return Fail("Scroll could not be found.");
            }
            catch(ArgumentException e)
            {
                return Fail(e.Message);
            }

            // Reached only after a successful deal, since every failure returns earlier.
            MessageCenter.Post(new ProfileDataInfo(sender), sender);
            return Ok();
        }
    }
}
