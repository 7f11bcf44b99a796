/*
 * Always replies with a fixed empty status list in feed, without fetching anything.
 */
namespace platform.message.lobby
{
    public class GetTwitterFeed : LobbyMessage
    {
        public string feed;

        public override platform.message.Message Handle()
        {
            feed = "{statuses:[]}";
            return this;
        }
    }
}
