using System.Collections.Generic;
using platform.message;

namespace platform.service.server
{
	public class UpdateActiveServerGames : ReceivableMessage
	{
		/// <summary>
		/// The sender's node id. The receiver prunes only that node's games.
		/// </summary>
		public readonly string serverId = Config.NodeId();
		public readonly ICollection<long> gameIds;

		public UpdateActiveServerGames(ICollection<long> gameIds)
		{
			this.gameIds = gameIds;
		}

		public override Message Handle()
		{
			ServerGameRegistry.UpdateActiveGames(serverId, gameIds);
			return null;
		}
	}
}
