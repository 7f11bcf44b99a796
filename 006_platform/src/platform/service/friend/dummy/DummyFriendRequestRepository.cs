/*
 * Implements FriendRequestRepository with no storage: every mutating call returns null and every
 * query returns an empty array. FriendService.SendFriendRequestUpdate returns without posting
 * anything when it gets such a null request, and pending lists come back empty.
 */
using platform.service.friend;

namespace platform.service.friend.dummy
{
    public class DummyFriendRequestRepository : FriendRequestRepository
    {
        public FriendRequest CreateRequest(string requestingUserId, string targetUserId)
        {
            return null;
        }

        public FriendRequest AcceptRequest(string requestId)
        {
            return null;
        }

        public FriendRequest DeclineRequest(string requestId)
        {
            return null;
        }

        public FriendRequest CancelRequest(string requestId)
        {
            return null;
        }

        public FriendRequest[] GetPendingRequestsForUser(string targetUserId)
        {
            return new FriendRequest[0];
        }

        public FriendRequest[] GetPendingSentRequestsForUser(string requestingUserId)
        {
            return new FriendRequest[0];
        }
    }
}
