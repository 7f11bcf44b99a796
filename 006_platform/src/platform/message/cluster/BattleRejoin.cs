/*
 * Looks up the sender's active game by name and posts a redirect to its server. It returns null on
 * success and a fail when there is no game.
 */
namespace platform.message.cluster {
	public class BattleRejoin : ReceivableMessage {
		public override Message Handle() {
			var info = platform.service.server.ServerGameRegistry.GetServerGameInfo(sender.name);
			if (info == null) return Fail("No active game for profile.");
			platform.service.MessageCenter.Post(new BattleRedirect(info.serverIp, info.serverPort), sender);
			return null;
		}
	}
}
