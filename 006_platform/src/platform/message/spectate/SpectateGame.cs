using platform.service.spectate;

namespace platform.message.spectate
{
    /// <summary>
    /// Sent to the game server after a spectate redirect: starts watching the game. The game's
    /// info and state are the answer.
    /// </summary>
    public class SpectateGame : ReceivableMessage
    {
        public long? gameId;

        public override Message Handle()
        {
            if (gameId == null) return Fail("The argument 'gameId' is missing.");
            SpectateService.Spectate(sender, gameId.Value);
            return null;
        }
    }
}
