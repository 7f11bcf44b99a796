using System;
using platform.model.entity;
using platform.model.entity.replay;
using platform.service;

namespace platform.message.replay
{
    public class GetReplayLog : ReceivableMessage
    {
        private long? gameId;
        private string log;

        public override Message Handle()
        {
            // A missing gameId skips the running-game check and finds no replay.
            global::battle.Game game = gameId == null ? null : GameRegistry.GameForGameId((long) gameId);

            // Logs of games still in progress are refused, so a live opponent's play cannot be
            // read mid-match.
            if (game != null && !game.IsGameOver())
            {
                return Fail("The game is still being played.");
            }

            // As in the replay listing, only its players may read the log of a private game.
            GameReplayEntity replay = GameReplayEntity.Find(gameId);
            if (replay == null || !replay.InGame(sender) && !replay.IsPublic())
            {
                return Fail("The replay is not available.");
            }

            try
            {
                this.log = global::battle.util.GameLog.Get(gameId);
            }
            catch (Exception e)
            {
                // The exception text is returned to the client as part of the failure message.
                return Fail("Could not read game log. Id: " + java.lang.JString.ValueOf((object) gameId) + " Reason: " + e.Message);
            }        

            return this;
        }
    }
}
