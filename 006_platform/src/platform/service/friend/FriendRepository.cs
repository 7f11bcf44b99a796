/*
 * Storage contract for friendships and blocks, keyed by user name; block calls take the blocking
 * user first and the target second, so argument order matters.
 */
using platform.model.entity;

namespace platform.service.friend {
	public interface FriendRepository {
		User[] GetFriendsForUser(string userName);

		void RemoveFriend(string friend1UserName, string friend2UserName);

		bool HasBlocked(string blockingUserName, string targetUserName);

		void Block(string blockingUserName, string targetUserName);

		void Unblock(string blockingUserName, string targetUserName);

		User[] GetBlockedUsersForUser(string userName);
	}
}
