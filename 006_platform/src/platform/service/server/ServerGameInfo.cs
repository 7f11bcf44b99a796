using battle;

namespace platform.service.server
{
    /// <summary>
    /// Where a running game is played: the game, its two players and the game server that hosts
    /// it. Game servers send it to the lobbies when a game starts, so a player who drops out can
    /// be sent back to the right server.
    /// </summary>
    public class ServerGameInfo
    {
        public readonly long gameId;
        public readonly string serverId;
        public readonly string serverIp;
        public readonly int serverPort;
        public readonly string whiteProfileName;
        public readonly string blackProfileName;

        public ServerGameInfo()
        {
        }

        /// <summary>
        /// Built on the game server itself, so the server fields describe this node.
        /// </summary>
        public ServerGameInfo(Game game)
        {
            platform.model.entity.Server self = platform.model.entity.Server.FindByConfigId();
            gameId = game.GameId();
            serverId = Config.NodeId();
            serverIp = self.Ip();
            serverPort = self.port;
            whiteProfileName = game.WhitePlayer().profile.name;
            blackProfileName = game.BlackPlayer().profile.name;
        }
    }
}
