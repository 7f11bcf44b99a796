/*
 * Boots one node. It gets the server container and calls Vars.Test, then looks up this node's
 * Server entity by its configured id and starts parts according to that entity's roles. The entity
 * manager is closed once startup finishes.
 */
using platform.bootstrapper;
using platform.model.entity.customgame;
using platform.model.entity.deck;
using platform.model.entity.vars;
using platform.service.moderator;
using platform.service.store;

namespace platform
{
	public class Server
	{
		public static readonly long startTime = java.lang.JavaSystem.CurrentTimeMillis();

		// A static constructor makes startTime the time Main is first called, not that of its first read.
		static Server() { }

		public static void Main(string[] args)
		{
			ServerContainer.GetContainer();
			Vars.Test();
			// If no row matches the configured id, the node logs the error and exits Main without
			// starting anything.
			platform.model.entity.Server server = platform.model.entity.Server.FindByConfigId();
			if (server == null)
			{
				// Config.NodeId is called again here. Outside dev mode with scrolls.node.id unset,
				// it throws instead of logging.
				platform.util.LogUtil.game.Error("Could not find the node id '" + Config.NodeId() + "' in the database.");
				return;
			}
			if (server.HasRole(platform.model.entity.Server.ServerRole.RESOURCE))
			{
				// The HTTP server takes the port after the node's own. With port 8081 it listens
				// on 8082, while the game server below uses 8081.
				platform.http.HttpServer.Start(server.port + 1);
			}
			// The game server starts once even when a node has more than one of the GAME, LOBBY
			// and LOOKUP roles.
			if (server.HasRole(platform.model.entity.Server.ServerRole.GAME) || server.HasRole(platform.model.entity.Server.ServerRole.LOBBY) || server.HasRole(platform.model.entity.Server.ServerRole.LOOKUP))
			{
				platform.game.GameServer.Start(server.port);
				platform.util.LogUtil.game.Info("Started " + server.Id());
			}
			if (server.HasRole(platform.model.entity.Server.ServerRole.JOBS))
			{
				StoreService.Init();
				platform.service.StatsService.Init();
				platform.service.RatingService.InitRatingDecay();
				ModeratorService.InitCleanup();
				platform.service.WeeklyWinnerService.InitWeeklyWinners();
				platform.service.tower.TowerGeneratorService.Init();
				platform.service.tower.DailyTrialService.Init();
				CustomGameService.RecompileAll();
			}
			// This runs after the role-based starts return, so the entity manager is closed on the
			// thread that ran startup.
			platform.model.entity.Dao.CloseEntityManager();
		}
	}
}
