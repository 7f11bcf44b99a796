/*
 * Tracks which lobby server new clients should be sent to. The static constructor picks one at
 * once and starts a background thread that re-evaluates the choice every 5 seconds, each pass
 * inside its own entity manager. GetLobbyServer returns the cached choice, which is null if no
 * lobby server was found.
 */
using System;
using System.Threading;
using platform.model.entity;
using platform.util;
using static platform.model.entity.Server;

namespace platform.service
{
	using Server = platform.model.entity.Server;
	public class LobbyLookupService
	{
		private static int MAX_CONNECTIONS = 15000;
		
		public static Server GetLobbyServer()
		{
			return active;
		}
		
		private static void  UpdateActive()
		{
			if (active == null)
			{
				active = ChooseInitialActiveServer();
				return ;
			}

			// The record is reloaded so its connection count and heartbeat are current; the choice
			// switches when it reaches 15000 connections or has been silent for 30 seconds.
			active = Server.Find(active.Id());
			if (active.connectionCount >= MAX_CONNECTIONS || active.HasStopped(30000))
			{
				// We need to switch active servers.
				active = ServersService.LeastConnections(ServerRole.LOBBY);
			}
		}
		
		private static Server ChooseInitialActiveServer()
		{
			Server choice = null;
			foreach (Server server in ServersService.Servers(ServerRole.LOBBY))
			{
				if (server.connectionCount < MAX_CONNECTIONS)
				{
					// Example: lobby servers with 100, 14000 and 15000 connections give 14000; on
					// ties the later server in the list wins.
					if (choice == null || server.connectionCount >= choice.connectionCount)
					{
						// Choose the server with the highest connection count that's still below the max.
						choice = server;
					}
				}
			}
			
			if (choice != null)
			{
				return choice;
			}

			// No lobby server is below the maximum, so fall back to the one with the fewest
			// connections, which is null when there are none.
			return ServersService.LeastConnections(ServerRole.LOBBY);
		}
		
		static LobbyLookupService()
		{
			try
			{
				UpdateActive();
			}
			catch (System.Exception e)
			{
				LogUtil.game.Error("Exception in LobbyLookupService initial lookup.", e);
			}
			new UpdateActiveThread().Start();
		}
		
		private static Server active;
		
		private class UpdateActiveThread
		{
			public UpdateActiveThread()
			{
			}
			
			private Thread thread;
			
			public virtual void  Start()
			{
				thread = new Thread(new ThreadStart(this.Run))
				         	{IsBackground = true, Name = "UpdateActiveThread"};
				thread.Start();
			}
			
			public virtual void  Run()
			{
				while (true)
				{
					RunOnce();
					try
					{
						Thread.Sleep(5000);
					}
					catch (ThreadInterruptedException)
					{
					}
				}
			}

			internal static void RunOnce()
			{
				{
					try
					{
						// Each pass opens an entity manager and the finally block closes it even
						// when the lookup throws.
						Dao.EntityManager();
						UpdateActive();
					}
					catch (System.Exception e)
					{
						LogUtil.game.Error("Exception in UpdateActiveThread.", e);
					}
					finally
					{
						Dao.SafeCloseEntityManager();
					}
				}
			}
		}
		/// <summary>
		/// Runs one pass synchronously on the caller's thread.
		/// </summary>
		public static void UpdateActiveStep()
		{
			UpdateActiveThread.RunOnce();
		}
	}
}
