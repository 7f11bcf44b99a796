/*
 * Outgoing message carrying only a game type, fixed at construction; it does not override Handle.
 */
using platform.message;
using platform.service.matching;
using platform.util;
using static battle.Game;
using platform.message.match;
using platform.service;

namespace platform.message.match
{
    public class GameMatch : platform.message.Message
    {
        public readonly GameType gameType;

        public GameMatch(GameType gameType)
        {
            this.gameType = gameType;
        }
    }
}
