/*
 * Passes the sender's acceptance of a match to MatchService and returns null instead of a reply
 * message.
 */
using platform.message;
using platform.service.matching;
using platform.util;
using static battle.Game;
using platform.message.match;
using platform.service;

namespace platform.message.match
{
      public class GameMatchAccept : GameMatchMessage
    {
        public override platform.message.Message Handle()
        {
            MatchService.AcceptMatch(sender);
            return null;
        }
    }
}
