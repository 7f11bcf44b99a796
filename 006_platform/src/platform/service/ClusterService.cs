/*
 * Records which game server each clustered game goes to, as ServerGame rows, and prunes this
 * node's rows. Prepare picks the game server with the lowest load, writes a row for the pairing
 * and commits. Cleanup runs from the server update loop and deletes this node's rows once they are
 * stale and no longer claimed by the in-memory game registry. Init deletes every row held by this
 * node.
 */
using System;
using platform.model.entity;
using platform.util;

namespace platform.service
{
	using Server = platform.model.entity.Server;
	public class ClusterService
	{
		public static void  Init()
		{
			ServerGame.DeleteByServerId(Config.NodeId());
		}
		
		/// <summary>
		/// Five minutes in milliseconds; a row younger than this is kept even if neither profile
		/// has a registered game yet.
		/// </summary>
		private const long MAX_GAME_CONNECT_TIME = 300000;
		
		public static void  Cleanup()
		{
			try
			{
				long now = Time.DatabaseNow();
				foreach (ServerGame serverGame in ServerGame.FindAllOnServer(Config.NodeId()))
				{
					// A row goes only when it is older than the limit and both profile lookups in
					// GameRegistry return null; e.g. a row stamped 301000 ms ago with no live game
					// for either player is deleted.
					if (now - serverGame.Ts().GetTimeInMillis() > MAX_GAME_CONNECT_TIME && 
					    GameRegistry.GameFor(serverGame.profile1) == null && 
					    GameRegistry.GameFor(serverGame.profile2) == null)
					{
						ServerGame.DeleteById(serverGame.Id());
					}
				}
			}
			catch (System.Exception x)
			{
				LogUtil.game.Error("ClusterService thread failed ", x);
			}
		}
		
		public static Server Prepare(battle.Game.GameType gameType, platform.model.entity.Profile profile1, platform.model.entity.Profile profile2, System.String deck1, System.String deck2, platform.model.entity.setup.SetupPipeEntity setupPipe, System.String additionalCode)
		{
			Server gameServer = ServersService.LowestLoad(Server.ServerRole.GAME);
			if (gameServer == null)
			{
				throw new platform.util.SystemException("Could not find any game server to prepare a clustered game on.");
			}
			string gameServerId = gameServer.Id();
			// A null setup pipe is stored as a null id; the commit that follows persists the row
			// before the server is returned.
			ServerGame.Create(gameServerId, gameType, profile1, profile2, deck1, deck2, setupPipe != null ? setupPipe.Id() : (int?) null, additionalCode);
			Dao.Commit();
			return gameServer;
		}
	}
}
