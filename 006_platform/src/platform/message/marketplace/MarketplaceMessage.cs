/*
 * Base for marketplace messages. It gives subclasses the shared marketplace service and maps offer
 * entities to the MarketplaceOffer objects placed in replies.
 */
using System.Collections.Generic;
using platform.model.entity.marketplace;
using platform.service.achievement;
using platform.service.marketplace;

namespace platform.message.marketplace
{
    public abstract class MarketplaceMessage:ReceivableMessage
    {
      protected internal MarketplaceService GetMarketplaceService()
      {
        return MarketplaceService.Get();
      }

      /// <summary>
      /// A null sequence maps to an empty list rather than null, so callers of this overload always
      /// get a list.
      /// </summary>
      protected internal List<MarketplaceOffer> Map(IEnumerable<MarketplaceOfferEntity> entities)
      {
        List<MarketplaceOffer> result = new List<MarketplaceOffer>();
        if (entities != null)
        {
          foreach(var entity in entities)
          {
            result.Add(Map(entity));
          }
            
        }

        return result;
      }

      protected internal MarketplaceOffer Map(MarketplaceOfferEntity entity)
      {
        return CreateDTO(entity);
      }


      private static MarketplaceOffer CreateDTO(MarketplaceOfferEntity entity)
      {
        return new MarketplaceOffer(entity);
      }
    }
}
