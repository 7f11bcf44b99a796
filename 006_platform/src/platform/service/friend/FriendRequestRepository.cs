/*
 * Storage contract for friend requests, created from two user names; accept, decline and cancel
 * each take a request UUID and return the request, and pending lists come in two forms.
 */
using platform.model.entity;

namespace platform.service.friend {
	public interface FriendRequestRepository {
		FriendRequest CreateRequest(string senderUserName, string recipientUserName);

		FriendRequest AcceptRequest(string requestUuid);

		FriendRequest DeclineRequest(string requestUuid);

		FriendRequest CancelRequest(string requestUuid);

		FriendRequest[] GetPendingRequestsForUser(string userName);

		FriendRequest[] GetPendingSentRequestsForUser(string userName);
	}
}
