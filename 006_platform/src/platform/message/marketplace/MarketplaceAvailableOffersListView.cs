/*
 * Returns, as a new instance, the marketplace card types available to the sender at the requested
 * card level. ArgumentExceptions from the service are turned into a Fail reply.
 */
using System;
using System.Collections.Generic;
using platform.model.entity.marketplace;
using platform.service.marketplace;
using platform.util;

namespace platform.message.marketplace
{
    public class MarketplaceAvailableOffersListView:MarketplaceMessage
    {
      private sbyte? cardLevel;
      private List<MarketplaceTypeAvailability> available;


      /// <summary>
      /// The request instance carries only cardLevel. The reply is built through this constructor
      /// with both the level and the available types set.
      /// </summary>
      public MarketplaceAvailableOffersListView(sbyte? cardLevel, List<MarketplaceTypeAvailability> available)
      {
        this.cardLevel = cardLevel;
        this.available = available;
      }

      public override platform.message.Message Handle()
      {
        try
        {
          List<MarketplaceTypeAvailability> types = GetMarketplaceService().GetAvailableTypes(sender, cardLevel);
          return new MarketplaceAvailableOffersListView(cardLevel, types);
        }
        catch(ArgumentException e)
        {
          return Fail(e.Message);
        }
          
      }
    }
}
