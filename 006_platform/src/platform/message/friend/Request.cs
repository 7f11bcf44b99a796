using platform.service.friend;

namespace platform.message.friend
{
    /// <summary>
    /// A friend request between two profiles, with the stored request itself (its id and
    /// status).
    /// </summary>
    public class Request
    {
        public readonly Person from;
        public readonly Person to;
        public readonly FriendRequest request;

        public Request(Person from, Person to, FriendRequest request)
        {
            this.from = from;
            this.to = to;
            this.request = request;
        }
    }
}
