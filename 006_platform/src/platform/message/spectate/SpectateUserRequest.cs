using platform.model.entity;
using platform.service.spectate;

namespace platform.message.spectate
{
    /// <summary>
    /// Asks to watch the game a named player is in.
    /// </summary>
    public class SpectateUserRequest : SpectateMessage
    {
        public string username;

        public SpectateUserRequest()
        {
        }

        public SpectateUserRequest(string username)
        {
            this.username = username;
        }

        public override Message Handle()
        {
            if (username == null) return Fail("The argument 'username' is missing.");
            // The watchable games list players by their stored names.
            Profile profile = Profile.FindByNameIgnoreCase(username);
            string name = profile != null ? profile.name : username;
            SpectatableGameInfo game = SpectatableGameRegistry.GetSpectatableGameFor(name);
            if (game == null) return Fail(name + " is not in a game that can be watched.");
            return Redirect(game);
        }
    }
}
