using System;
using java.util;
using platform.model.entity;
using java.lang;

namespace platform.service.server
{
	using Server = platform.model.entity.Server;
	public class ServerGameRegistry
	{
		/// <summary>
		/// Both maps change together under the class lock, so a game is in one only if it is in the
		/// other.
		/// </summary>
		private static readonly JavaHashMap<string, JavaHashSet<ServerGameInfo>> serverIdToGames = new JavaHashMap<string, JavaHashSet<ServerGameInfo>>();
		private static readonly JavaHashMap<long, ServerGameInfo> gameIdToGame = new JavaHashMap<long, ServerGameInfo>();

		public static ServerGameInfo GetServerGameInfo(long gameId)
		{
			lock (typeof(ServerGameRegistry))
			{
				return gameIdToGame.Get(gameId);
			}
		}

		/// <summary>
		/// Returns the first game, in map order, that the profile plays in as either colour.
		/// </summary>
		public static ServerGameInfo GetServerGameInfo(string profileName)
		{
			lock (typeof(ServerGameRegistry))
			{
				foreach (ServerGameInfo gameInfo in gameIdToGame.ValuesInOrder())
				{
					string wName = gameInfo.whiteProfileName;
					string bName = gameInfo.blackProfileName;
					if (wName.Equals(profileName) || bName.Equals(profileName))
					{
						return gameInfo;
					}
				}
				return null;
			}
		}

		public static void RegisterGame(ServerGameInfo gameInfo)
		{
			lock (typeof(ServerGameRegistry))
			{
				if (!serverIdToGames.ContainsKey(gameInfo.serverId))
				{
					serverIdToGames.Put(gameInfo.serverId, new JavaHashSet<ServerGameInfo>());
				}
				serverIdToGames.Get(gameInfo.serverId).Add(gameInfo);
				gameIdToGame.Put(gameInfo.gameId, gameInfo);
			}
		}

		public static void UpdateActiveGames(string serverId, System.Collections.Generic.ICollection<long> activeGameIds)
		{
			lock (typeof(ServerGameRegistry))
			{
				if (!serverIdToGames.ContainsKey(serverId))
				{
					serverIdToGames.Put(serverId, new JavaHashSet<ServerGameInfo>());
				}
				JavaHashSet<ServerGameInfo> currentGames = serverIdToGames.Get(serverId);
				// Iterates a copy because games are removed from the set inside the loop.
				foreach (ServerGameInfo sgInfo in new System.Collections.Generic.List<ServerGameInfo>(currentGames))
				{
					// Games of this server missing from the reported ids are dropped from both
					// maps.
					if (!activeGameIds.Contains(sgInfo.gameId))
					{
						currentGames.Remove(sgInfo);
						gameIdToGame.Remove(sgInfo.gameId);
					}
				}
				Cleanup();
			}
		}
		
		private static void Cleanup()
		{
			// The lock is re-entrant, so calling this from UpdateActiveGames does not block.
			lock (typeof(ServerGameRegistry))
			{
				foreach (string serverId in new System.Collections.Generic.List<string>(serverIdToGames.KeySet()))
				{
					Server server = Server.Find(serverId);
					// Drops every game of a server that is unknown or for which HasStopped(60000L)
					// holds.
					if (server == null || server.HasStopped(60000L))
					{
						foreach (ServerGameInfo game in serverIdToGames.Get(serverId))
						{
							gameIdToGame.Remove(game.gameId);
						}
						serverIdToGames.Remove(serverId);
					}
				}
			}
		}
	}
}
