using platform.model.entity.store;

namespace platform.message.store
{
    /// <summary>
    /// An idol for sale, with whether the player has it already.
    /// </summary>
    public class IdolItem : StoreItem
    {
        public readonly short idolType;
        public readonly bool isPurchased;

        public IdolItem(StoreItemEntity sie, bool isPurchased)
            : base(sie)
        {
            this.idolType = System.Convert.ToInt16(sie.RefId());
            this.isPurchased = isPurchased;
        }
    }
}
