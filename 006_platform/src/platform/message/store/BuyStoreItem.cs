/*
 * Message that buys one store item for the sender, always paying with gold.
 */
using System;
using platform.service.store;

namespace platform.message.store
{
    public class BuyStoreItem : StoreMessage
    {
        public long? itemId;

        public override Message Handle()
        {
            // A missing item id fails with ArgumentException before the store service is called.
            if (!itemId.HasValue) throw new ArgumentException("In BuyStoreItem, argument itemId is missing.");
            return StoreService.BuyStoreItem(sender, itemId.Value, StoreService.PayType.Gold);
        }
    }
}
