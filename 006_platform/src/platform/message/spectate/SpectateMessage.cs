using platform.message.cluster;
using platform.service.spectate;

namespace platform.message.spectate
{
    /// <summary>
    /// Base for the spectate requests a lobby answers: they find a game that may be watched and
    /// send the client to the game server that runs it.
    /// </summary>
    public abstract class SpectateMessage : ReceivableMessage
    {
        /// <summary>
        /// The redirect to the game's server, or a fail when the game is gone or its server is
        /// unknown.
        /// </summary>
        protected Message Redirect(SpectatableGameInfo game)
        {
            if (game == null) return Fail("There is no game to watch.");
            platform.model.entity.Server server = platform.model.entity.Server.Find(game.serverId);
            if (server == null) return Fail("The game's server is not running.");
            return new SpectateRedirect(server.Ip(), server.port, game.gameId);
        }
    }
}
