/*
 * Tells a client the server address and the game id to spectate; it holds data only.
 */
namespace platform.message.cluster {
	public class SpectateRedirect : Message {
		public string ip;
		public int port;
		public long gameId;

		public SpectateRedirect(string ip, int port, long gameId) {
			this.ip = ip;
			this.port = port;
			this.gameId = gameId;
		}
	}
}
