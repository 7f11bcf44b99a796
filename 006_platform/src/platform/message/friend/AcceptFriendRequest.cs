/*
 * Checks that the request waits for the sender's answer, accepts it, tells both sides of the
 * change, then posts fresh friend lists to the sender and to the requesting profile.
 */
using platform.model.entity;
using platform.service;
using platform.service.friend;

namespace platform.message.friend
{
    /// <summary>
    /// Accepts a friend request addressed to the sender; both sides are told and get their new
    /// friend lists.
    /// </summary>
    public class AcceptFriendRequest : ReceivableMessage
    {
        public string requestId;

        public override Message Handle()
        {
            if (requestId == null) return Fail("The argument 'requestId' is missing.");
            // Only requests the sender could answer are accepted; any other id fails here before
            // anything changes.
            if (!FriendService.GetPendingRequests(sender).Exists(r => r.request.Id() == requestId)) return Fail("No such friend request.");
            FriendRequest request = FriendService.AcceptFriend(requestId);
            if (request == null) return Fail("No such friend request.");
            FriendService.SendFriendRequestUpdate(request);
            Profile other = Profile.FindByUserUuid(request.GetRequestingUserId());
            MessageCenter.Post(new GetFriends(sender), sender);
            // The requester is found by user uuid and may be missing; then only the sender gets a
            // new list.
            if (other != null) MessageCenter.Post(new GetFriends(other), other);
            return Ok();
        }
    }
}
