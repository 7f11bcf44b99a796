/*
 * Store listing for an avatar outfit, adding the outfit entity and whether it is already purchased
 * to the base store entry.
 */
using platform.model.entity.store;
using platform.model.entity.avatar;

namespace platform.message.store
{
    public class AvatarOutfitItem : StoreItem
    {
        public readonly bool isPurchased;
        public readonly AvatarOutfitEntity avatar;

		public AvatarOutfitItem(StoreItemEntity sie, AvatarOutfitEntity avatar, bool isPurchased)
			: base(sie)
		{
			this.avatar = avatar;
			this.isPurchased = isPurchased;
		}
    }
}
