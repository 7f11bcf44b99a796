namespace platform.message.cluster {
	/// <summary>
	/// Tells the client which game server runs its battle, so it connects there and joins it.
	/// </summary>
	public class BattleRedirect : Message {
		public string ip;
		public int port;

		public BattleRedirect(string ip, int port) {
			this.ip = ip;
			this.port = port;
		}
	}
}
