using platform.model.entity;
using platform.service.server;

namespace platform.message.server
{
	/// <summary>
	/// Sent at sign-in: the game the player is still in, or none, so the client can offer to
	/// rejoin it.
	/// </summary>
	public class ActiveGame : Message
	{
		private readonly ServerGameInfo serverGameInfo;

		public ActiveGame(Profile profile)
		{
			serverGameInfo = ServerGameRegistry.GetServerGameInfo(profile.name);
		}
	}
}
