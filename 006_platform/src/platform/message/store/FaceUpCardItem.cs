using platform.model.entity.store;

namespace platform.message.store
{
    /// <summary>
    /// A named scroll offered to one player, with whether he already bought it.
    /// </summary>
    public class FaceUpCardItem : StoreItem
    {
        public readonly short cardTypeId;
        public readonly bool isPurchased;

        public FaceUpCardItem(StoreItemEntity sie, bool isPurchased)
            : base(sie)
        {
            this.cardTypeId = System.Convert.ToInt16(sie.RefId());
            this.isPurchased = isPurchased;
        }
    }
}
