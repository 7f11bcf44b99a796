using battle;
using platform.message;

namespace platform.service.server
{
	public class RegisterServerGame : ReceivableMessage
	{
		private readonly ServerGameInfo gameInfo;
		
		public RegisterServerGame(Game game)
		{
			// Built on the sending node. Handle registers it on the receiving one.
			gameInfo = new ServerGameInfo(game);
		}

		public override Message Handle()
		{
			ServerGameRegistry.RegisterGame(gameInfo);
			return null;
		}
	}
}
