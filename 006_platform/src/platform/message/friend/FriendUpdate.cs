namespace platform.message.friend
{
    /// <summary>
    /// Tells a friend that a profile came online, moved or went offline.
    /// </summary>
    public class FriendUpdate : Message
    {
        public readonly Person friend;

        public FriendUpdate()
        {
        }

        public FriendUpdate(Person friend)
        {
            this.friend = friend;
        }
    }
}
