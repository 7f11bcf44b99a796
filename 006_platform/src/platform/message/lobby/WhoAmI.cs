/*
 * Replies with a new message carrying the sender's profile name; the parameterless constructor
 * leaves profile null.
 */
namespace platform.message.lobby
{
    public class WhoAmI : LobbyMessage
    {
        internal string profile;

        public WhoAmI()
        {
        }

        public WhoAmI(string profile)
        {
            this.profile = profile;
        }

        public override platform.message.Message Handle()
        {
            return new WhoAmI(sender.name);
        }
    }
}
