/*
 * Store listing for a bundle: the base store entry plus the contained store items, whose list
 * reference is kept as passed, and a purchased flag.
 */
using System.Collections.Generic;
using platform.model.entity.store;

namespace platform.message.store
{
    public class BundleItem : StoreItem
    {
        public List<StoreItem> storeItems;
        public readonly bool isPurchased;

        public BundleItem(StoreItemEntity sie, List<StoreItem> storeItems, bool isPurchased)
            : base(sie)
        {
            this.storeItems = storeItems;
            this.isPurchased = isPurchased;
        }
    }
}
