using System.Collections.Generic;
using platform.model.entity.store;
using platform.service.store;

namespace platform.message.store
{
    /// <summary>
    /// Request and reply: the items on sale to the sender, those for everyone and his own
    /// offers. His own offers are first renewed where they expired.
    /// </summary>
    public class GetStoreItems : StoreMessage
    {
        private List<StoreItem> items;

        public override Message Handle()
        {
            StoreService.EnsurePersonalStoreItems(sender);
            List<StoreItemEntity> entities = new List<StoreItemEntity>(StoreItemEntity.FindItemsForAll());
            entities.AddRange(StoreItemEntity.FindPersonalItems(sender));
            // A stable sort, so items of equal sort value keep the order the queries gave.
            List<StoreItemEntity> sorted = new List<StoreItemEntity>(System.Linq.Enumerable.OrderBy(entities, e => e.SortValue()));
            items = StoreService.GetStoreItems(sorted, sender);
            return this;
        }
    }
}
