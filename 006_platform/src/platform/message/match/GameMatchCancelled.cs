/*
 * Outgoing cancellation notice holding an info text and its creation time, in milliseconds since
 * the epoch.
 */
using platform.message;
using static battle.Game;
using platform.message.match;
using java.lang;

namespace platform.message.match
{
    public class GameMatchCancelled : platform.message.Message
    {
        private readonly string info;
        private readonly long ts = JavaSystem.CurrentTimeMillis();

        public GameMatchCancelled(string info)
        {
            this.info = info;
        }
    }
}
