/*
 * Outgoing status telling whether the receiver is in a match queue and for which game type. Both
 * values are fixed at construction, and the message has no Handle.
 */
using platform.message;
using platform.service.matching;
using platform.util;
using static battle.Game;
using platform.message.match;

namespace platform.message.match
{
    public class GameMatchQueueStatus : platform.message.Message
    {
        public readonly bool inQueue;
        public readonly GameType gameType;

        public GameMatchQueueStatus(bool inQueue, GameType gameType)
        {
            this.inQueue = inQueue;
            this.gameType = gameType;
        }
    }
}
