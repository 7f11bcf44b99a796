/*
 * Maps a friend request to the friend_requests table, keyed by a random GUID string and linking a
 * requesting user id and a target user id with a status. The two-argument constructor always
 * starts a request as PENDING, and later changes go only through SetStatus.
 */
using javax.persistence;
using platform.model.entity;

namespace platform.service.friend
{
    /// <summary>
    /// A friend request, kept in the store (friend_requests); an accepted one stands for the
    /// friendship.
    /// </summary>
    [Entity]
    [Table("friend_requests")]
    public class FriendRequest : BaseEntity<string>
    {
        /// <summary>
        /// Each member has an explicit number, so reordering the members does not change any
        /// member's value.
        /// </summary>
        public enum Status
        {
            PENDING = 0,
            ACCEPTED = 1,
            DECLINED = 2,
            CANCELED = 3
        }

        [Id]
        private string id;
        [Column("requesting_user_id")]
        private string requestingUserId;
        [Column("target_user_id")]
        private string targetUserId;
        /// <summary>
        /// Nullable: stays null on an instance made by the empty constructor until it is set or
        /// loaded.
        /// </summary>
        private Status? status;

        public FriendRequest()
        {
        }

        /// <summary>A new pending request with a fresh UUID.</summary>
        public FriendRequest(string requestingUserId, string targetUserId)
        {
            id = System.Guid.NewGuid().ToString();
            this.requestingUserId = requestingUserId;
            this.targetUserId = targetUserId;
            status = Status.PENDING;
        }

        public override string Id()
        {
            return id;
        }

        public string GetRequestingUserId()
        {
            return requestingUserId;
        }

        public string GetTargetUserId()
        {
            return targetUserId;
        }

        public Status? GetStatus()
        {
            return status;
        }

        public void SetStatus(Status status)
        {
            this.status = status;
        }
    }
}
