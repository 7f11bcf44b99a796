/*
 * Puts a card up for sale for the sender at the given price through the marketplace service. Demo
 * profiles are refused.
 */
using System;
using platform.message;
using platform.service.marketplace.validation.offer;
using platform.util;

namespace platform.message.marketplace
{
    public class MarketplaceCreateOffer : MarketplaceMessage
    {
        private long? cardId;
        private int? price;

        public override platform.message.Message Handle()
        {
            if(sender.IsDemo())return DemoFail();

            try
            {
                // A price of 0 or below is rejected before the service is called. Invalid offer,
                // not found and argument errors from the service all become Fail replies with
                // their text.
                if (price.Value <= 0)
                {
                    return Fail("The price must be positive.");
                }

                GetMarketplaceService().CreateOffer(cardId, sender, price);
            }
            catch (InvalidOfferException e)
            {
                return Fail(e.Message);
            }
            catch (com.valralor.commons.system.NotFoundException e)
            {
                return Fail(e.Message);
            }
            catch (ArgumentException e)
            {
                return Fail(e.Message);
            }
            return Ok();
        }
    }
}
