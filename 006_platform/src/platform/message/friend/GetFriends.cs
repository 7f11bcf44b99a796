using System.Collections.Generic;
using platform.model.entity;
using platform.service.friend;

namespace platform.message.friend
{
    /// <summary>
    /// Request and reply: the sender's friends with where each is online.
    /// </summary>
    public class GetFriends : ReceivableMessage
    {
        private List<Person> friends;

        public GetFriends()
        {
        }

        public GetFriends(Profile profile)
        {
            friends = FriendService.GetFriends(profile);
        }

        public override Message Handle()
        {
            return new GetFriends(sender);
        }
    }
}
