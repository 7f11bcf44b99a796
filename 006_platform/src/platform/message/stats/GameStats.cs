using System.Collections.Generic;
using platform.model.entity;

namespace platform.message.stats
{
    /// <summary>
    /// Request and reply: the stored statistics of each player of a finished game.
    /// </summary>
    public class GameStats : ReceivableMessage
    {
        public long? gameId;
        private List<GamePlayerStat> stats;

        public override Message Handle()
        {
            if (gameId == null) return Fail("The argument 'gameId' is missing.");
            stats = GamePlayerStat.FindForGame(gameId.Value);
            return this;
        }
    }
}
