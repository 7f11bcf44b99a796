/*
 * Checks the id against the sender's pending requests, declines it through FriendService and sends
 * both sides the declined request as an update.
 */
using platform.service.friend;

namespace platform.message.friend
{
    /// <summary>
    /// Declines a friend request addressed to the sender; both sides are told.
    /// </summary>
    public class DeclineFriendRequest : ReceivableMessage
    {
        public string requestId;

        public override Message Handle()
        {
            if (requestId == null) return Fail("The argument 'requestId' is missing.");
            // Only a request waiting for the sender's answer may be declined, so an id belonging
            // to another profile's request fails here before anything changes.
            if (!FriendService.GetPendingRequests(sender).Exists(r => r.request.Id() == requestId)) return Fail("No such friend request.");
            FriendRequest request = FriendService.DeclineFriendRequest(requestId);
            if (request == null) return Fail("No such friend request.");
            FriendService.SendFriendRequestUpdate(request);
            return Ok();
        }
    }
}
