using System.Collections.Generic;
using platform.model.entity;
using platform.service.friend;

namespace platform.message.friend
{
    /// <summary>
    /// Request and reply: the friend requests waiting for the sender's answer.
    /// </summary>
    public class GetFriendRequests : ReceivableMessage
    {
        private List<Request> requests;

        public GetFriendRequests()
        {
        }

        public GetFriendRequests(Profile profile)
        {
            requests = FriendService.GetPendingRequests(profile);
        }

        public override Message Handle()
        {
            return new GetFriendRequests(sender);
        }
    }
}
