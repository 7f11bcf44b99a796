/*
 * Store listing for an avatar part, carrying the part type's id and a purchased flag on top of the
 * base store entry.
 */
using platform.model.entity.store;
using platform.model.entity.avatar;

namespace platform.message.store
{
    public class AvatarPartItem : StoreItem
    {
        public readonly bool isPurchased;
        public readonly short avatarPart;

		public AvatarPartItem(StoreItemEntity sie, AvatarTypeEntity avatar, bool isPurchased)
			: base(sie)
		{
			this.avatarPart = (short) avatar.Id().Value;
			this.isPurchased = isPurchased;
		}
    }
}
