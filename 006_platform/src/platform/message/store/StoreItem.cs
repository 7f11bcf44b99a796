using platform.model.entity.store;

namespace platform.message.store
{
    /// <summary>
    /// One item as the store lists it: what it is and what it costs. Items of some types carry
    /// more, in the subclasses.
    /// </summary>
    public class StoreItem
    {
        public readonly long? itemId;
        public readonly StoreItemEntity.ItemType itemType;
        public readonly string itemName;
        public readonly string description;
        public readonly int costGold;

        public StoreItem(StoreItemEntity sie)
        {
            itemId = sie.Id();
            itemType = sie.GetItemType();
            itemName = sie.ItemName();
            description = sie.Description();
            costGold = sie.CostGold();
        }
    }
}
