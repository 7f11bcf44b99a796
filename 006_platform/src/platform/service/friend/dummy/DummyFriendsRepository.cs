/*
 * Implements FriendRepository with no storage: queries return empty arrays, HasBlocked always
 * returns false, and RemoveFriend, Block and Unblock do nothing. FriendService therefore sees no
 * friends and no blocks.
 */
using platform.service.friend;

namespace platform.service.friend.dummy
{
    public class DummyFriendsRepository : FriendRepository
    {
        public User[] GetFriendsForUser(string userId)
        {
            return new User[0];
        }

        public void RemoveFriend(string ownerId, string targetUserId)
        {
        }

        public bool HasBlocked(string ownerId, string targetUserId)
        {
            return false;
        }

        public void Block(string ownerId, string targetUserId)
        {
        }

        public void Unblock(string ownerId, string targetUserId)
        {
        }

        public User[] GetBlockedUsersForUser(string userId)
        {
            return new User[0];
        }
    }
}
