/*
 * Outgoing timeout notice whose only content is its creation time in milliseconds.
 */
using platform.message;
using platform.service.matching;
using static battle.Game;
using platform.message.match;
using java.lang;

namespace platform.message.match
{
    public class GameMatchTimeout:platform.message.Message
    {
        private long ts = JavaSystem.CurrentTimeMillis();
    }
}
