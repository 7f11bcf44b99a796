namespace platform.message.friend
{
    /// <summary>
    /// Sent to both sides of a friend request whenever it is made, accepted or declined.
    /// </summary>
    public class FriendRequestUpdate : Message
    {
        public readonly Request request;

        public FriendRequestUpdate(Request request)
        {
            this.request = request;
        }
    }
}
