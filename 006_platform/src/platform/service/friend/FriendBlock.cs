using javax.persistence;
using platform.model.entity;

namespace platform.service.friend
{
    /// <summary>
    /// One user ignoring another, kept in the store (friend_blocks); keyed by the pair.
    /// </summary>
    [Entity]
    [Table("friend_blocks")]
    public class FriendBlock : BaseEntity<string>
    {
        [Id]
        [Column("blocking_user_id")]
        internal string blockingUserId;
        [Id]
        [Column("target_user_id")]
        internal string targetUserId;

        public FriendBlock()
        {
        }

        public FriendBlock(string blockingUserId, string targetUserId)
        {
            this.blockingUserId = blockingUserId;
            this.targetUserId = targetUserId;
        }

        public override string Id()
        {
            return blockingUserId;
        }
    }
}
