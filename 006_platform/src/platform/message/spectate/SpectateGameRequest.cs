using platform.service.spectate;

namespace platform.message.spectate
{
    /// <summary>
    /// Asks to watch a game by its id.
    /// </summary>
    public class SpectateGameRequest : SpectateMessage
    {
        public long? gameId;

        public override Message Handle()
        {
            if (gameId == null) return Fail("The argument 'gameId' is missing.");
            return Redirect(SpectatableGameRegistry.GetSpectatableGameFor(gameId.Value));
        }
    }
}
