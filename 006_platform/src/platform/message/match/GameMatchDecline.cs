/*
 * Passes the sender's decline of a match to MatchService and replies Ok, unlike accept, which
 * returns null.
 */
using platform.message;
using platform.service.matching;
using platform.util;
using static battle.Game;
using platform.message.match;
using platform.service;

namespace platform.message.match
{
    public class GameMatchDecline : GameMatchMessage
    {
        public override platform.message.Message Handle()
        {
            MatchService.DeclineMatch(sender);
            return Ok();
        }
    }
}
